/*
 * Extends the item-tracking collection so it also follows each item's PropertyChanging event,
 * re-raising it as OnItemPropertyChanging next to the inherited OnItemPropertyChanged. Because
 * this class overrides the virtual hook method, the base constructor, ClearItems and the
 * deserialization callbacks attach and detach both handlers.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using InterfaceLibrary.PropertyNotifications.Interface;
using InterfaceLibrary.Collections.EventArguments;
using InterfaceLibrary.Collections.Handlers;

namespace InterfaceLibrary.Collections
{
    [Serializable()]
    public class ObservablePropertyCollection<T> : ObservablePropertyChangedCollection<T> where T : INotifyPropertyChanged, IInformPropertyChanging
    {
        /// <summary>
        /// Not serialized; subscribers must attach again after deserialization.
        /// </summary>
        [field: NonSerialized()]
        public event ItemPropertyChangingEventHandler OnItemPropertyChanging;

        public ObservablePropertyCollection()
        {
            
        }
        
        /// <summary>
        /// Repeats the base logic instead of calling it, so both subscriptions are managed here;
        /// later edits to the base method do not reach this class.
        /// </summary>
        protected override void ObservablePropertyCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            INotifyPropertyChanged npc;
            IInformPropertyChanging ipc;

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    npc = (INotifyPropertyChanged)item;
                    npc.PropertyChanged += new PropertyChangedEventHandler(Item_PropertyChanged);
                }

                foreach (var item in e.NewItems)
                {
                    ipc = (IInformPropertyChanging)item;
                    ipc.PropertyChanging += new ItemPropertyChangingEventHandler(item_PropertyChanging);
                }
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    npc = (INotifyPropertyChanged)item;
                    npc.PropertyChanged -= new PropertyChangedEventHandler(Item_PropertyChanged);
                }

                foreach (var item in e.OldItems)
                {
                    ipc = (IInformPropertyChanging)item;
                    ipc.PropertyChanging -= new ItemPropertyChangingEventHandler(item_PropertyChanging);
                }
            }
        }

        protected void item_PropertyChanging(object sender, ItemPropertyChangingEventArgs e)
        {
            ItemPropertyChangingEventHandler onItemPropertyChanging = OnItemPropertyChanging;
            if (onItemPropertyChanging != null)
            {
                // Passes the item's own args object rather than a new one, so the raising item
                // sees whatever subscribers changed on it; PropertyClass reads its Cancel
                // afterwards.
                onItemPropertyChanging(this, e);
            }
        }
    }

}
