/*
 * A named value from a connection that raises PropertyChanged and can refresh itself.
 */
using System.ComponentModel;
using InterfaceLibrary.Objects;

namespace InterfaceLibrary.Connections
{
    public interface IConnectionProperty : INamedObject, INotifyPropertyChanged
    {
        bool RefreshValue();
        object Value { get; set; }
    }
}
