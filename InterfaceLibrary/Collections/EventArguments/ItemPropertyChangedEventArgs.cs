/*
 * Carries the collection item that changed and the name of its changed property. Both are fixed at
 * construction and read-only afterwards.
 */
using System;
using System.ComponentModel;

namespace InterfaceLibrary.Collections.EventArguments
{
    public class ItemPropertyChangedEventArgs : EventArgs
    {
        private INotifyPropertyChanged _item;
        private string _propertyName;

        public INotifyPropertyChanged Item
        {
            get { return _item; }
        }

        public string PropertyName
        {
            get { return _propertyName; }
        }
        
        public ItemPropertyChangedEventArgs(INotifyPropertyChanged item, string propertyName)
        {
            _item = item;
            _propertyName = propertyName;
        }
    }
}
