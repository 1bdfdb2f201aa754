using System;

namespace InterfaceLibrary.Collections.EventArguments
{
    /// <summary>
    /// Carries a property change before it is made; a listener that sets Cancel stops it.
    /// </summary>
    public class ItemPropertyChangingEventArgs : EventArgs
    {
        public object Item { get; }
        public string PropertyName { get; }
        public object OldValue { get; }
        public object NewValue { get; }
        public bool Cancel { get; set; }

        public ItemPropertyChangingEventArgs(object item, string propertyName, object oldValue, object newValue)
        {
            Item = item;
            PropertyName = propertyName;
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
