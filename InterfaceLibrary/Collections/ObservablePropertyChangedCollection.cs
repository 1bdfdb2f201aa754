/*
 * Keeps a PropertyChanged subscription on each item while it is in the collection, and re-raises
 * every item change as OnItemPropertyChanged with the collection as sender. All hooking and
 * unhooking goes through the virtual ObservablePropertyCollection_CollectionChanged. It is fed by
 * the CollectionChanged event, by ClearItems before the reset, and by the deserialization
 * callbacks, so an override sees every path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.Serialization;
using InterfaceLibrary.PropertyNotifications.Interface;
using InterfaceLibrary.Collections.EventArguments;
using InterfaceLibrary.Collections.Handlers;


namespace InterfaceLibrary.Collections
{
    [Serializable()]
    public class ObservablePropertyChangedCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        /// <summary>
        /// Not serialized, so subscribers are lost on deserialization and must subscribe again.
        /// </summary>
        [field: NonSerialized()]
        public virtual event ItemPropertyChangedEventHandler OnItemPropertyChanged;

        /// <summary>
        /// Runs before the items are restored; restoring does not re-add them, so AssignItemHandlers
        /// hooks them afterwards.
        /// </summary>
        [OnDeserializing()]
        private void AssignHandlers(StreamingContext context)
        {
            this.CollectionChanged += new NotifyCollectionChangedEventHandler(ObservablePropertyCollection_CollectionChanged);
        }

        [OnDeserialized()]
        private void AssignItemHandlers(StreamingContext context)
        {
            // Replays the restored items as one Add, so each gets its PropertyChanged handler as
            // if freshly inserted.
            ObservablePropertyCollection_CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<T>(this)));
        }
        public ObservablePropertyChangedCollection()
        {
            // Deserialization does not run this constructor, which is why AssignHandlers repeats
            // this subscription.
            this.CollectionChanged += new NotifyCollectionChangedEventHandler(ObservablePropertyCollection_CollectionChanged);
        }

        /// <summary>
        /// Clear raises a Reset that lists no items, so the items lose their handlers here first.
        /// </summary>
        protected override void ClearItems()
        {
            ObservablePropertyCollection_CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new List<T>(this)));
            base.ClearItems();
        }

        /// <summary>
        /// Replace and Move carry both lists, so a replaced item is unhooked and its successor
        /// hooked. An item added twice is subscribed twice, and each removal drops one
        /// subscription.
        /// </summary>
        protected virtual void ObservablePropertyCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            INotifyPropertyChanged npc;

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    npc = (INotifyPropertyChanged)item;
                    npc.PropertyChanged += new PropertyChangedEventHandler(Item_PropertyChanged);
                }
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    npc = (INotifyPropertyChanged)item;
                    npc.PropertyChanged -= new PropertyChangedEventHandler(Item_PropertyChanged);
                }
            }
        }

        protected void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Copied to a local so a subscriber leaving between the null check and the call cannot
            // cause a null invocation.
            ItemPropertyChangedEventHandler onItemPropertyChanged = OnItemPropertyChanged;
            if (onItemPropertyChanged != null)
            {
                onItemPropertyChanged(this, new ItemPropertyChangedEventArgs(sender as INotifyPropertyChanged, e.PropertyName));
            }
        }
    }
}
