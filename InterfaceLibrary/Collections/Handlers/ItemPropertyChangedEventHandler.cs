/*
 * Signature for collection events that forward one item's property change.
 */
using InterfaceLibrary.Collections.EventArguments;

namespace InterfaceLibrary.Collections.Handlers
{
    public delegate void ItemPropertyChangedEventHandler (object sender, ItemPropertyChangedEventArgs e);
}
