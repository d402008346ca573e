/*
 * Extends the batching collection so that a property change on any held item is re-raised through
 * ItemPropertyChanged, with the item itself as sender. The constructors hook the items present at
 * construction. OnCollectionChanged hooks later items as they arrive in NewItems and unhooks them
 * when they leave in OldItems, and ClearItems unhooks everything before the list is emptied.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;

namespace NormeVex.Collections
{
    /// <summary>
    /// ObservableCollection subclass that monitors its own items for
    /// property changes and notifies its listeners of those changes.
    /// </summary>
    public class ObservableItemCollection<T> : ObservableCollection<T>
        where T : class, INotifyPropertyChanged
    {
        public ObservableItemCollection()
            : base()
        {
        }

        public ObservableItemCollection(IEnumerable<T> collection)
            : base(collection)
        {
            // The base constructor raises no collection events for its initial contents, so those
            // items are hooked here.
            this.ForEach(item => { if (item != null) item.PropertyChanged += ItemOnPropertyChanged; });
        }

        public ObservableItemCollection(List<T> list)
            : base(list)
        {
            this.ForEach(item => { if (item != null) item.PropertyChanged += ItemOnPropertyChanged; });
        }

        public event PropertyChangedEventHandler ItemPropertyChanged;

        private void ItemOnPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (null != this.ItemPropertyChanged)
            {
                this.ItemPropertyChanged(sender, e);
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // This override runs before the batching check in the base method, so items are hooked
            // and unhooked even while notifications are suspended. A move lists the same item in
            // both NewItems and OldItems, so it is hooked then unhooked and keeps one
            // subscription; an item held twice is subscribed twice and raises ItemPropertyChanged
            // twice per change.
            if (e.NewItems != null)
            {
                foreach (INotifyPropertyChanged item in e.NewItems)
                {
                    if (item != null)
                    {
                        item.PropertyChanged += ItemOnPropertyChanged;
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (INotifyPropertyChanged item in e.OldItems)
                {
                    if (item != null)
                    {
                        item.PropertyChanged -= ItemOnPropertyChanged;
                    }
                }
            }
            base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Clear raises a Reset with no old items, so every held item is unhooked here first.
        /// </summary>
        protected override void ClearItems()
        {
            this.ForEach(item => { if (item != null) item.PropertyChanged -= ItemOnPropertyChanged; });
            base.ClearItems();
        }
    }
}
