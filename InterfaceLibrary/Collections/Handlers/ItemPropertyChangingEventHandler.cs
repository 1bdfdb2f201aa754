/*
 * Signature for events announcing that an item's property is about to change.
 */
using InterfaceLibrary;
using InterfaceLibrary.Collections.EventArguments;

namespace InterfaceLibrary.Collections.Handlers
{
    public delegate void ItemPropertyChangingEventHandler(object sender, ItemPropertyChangingEventArgs e);
}
