/*
 * Describes a named, identified connection with a log-in step and a listening flag. It exposes its
 * live values as an item-tracking collection and the action commands it offers.
 */
using System.Collections.Generic;
using InterfaceLibrary.Objects;
using InterfaceLibrary.Scenarios;
using InterfaceLibrary.Collections;
using InterfaceLibrary.Collections.EventArguments;

namespace InterfaceLibrary.Connections
{
    public interface IConnection : INamedIdentifiedPropertyChangedObject
    {
        bool IsListening { get; set; }
        bool LogIn();
        ObservablePropertyChangedCollection<IConnectionProperty> ConnectionProperties { get; set; }
        List<IActionCommand> GetActionCommands();
    }
}
