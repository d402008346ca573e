/*
 * Extends the framework's observable collection so that a run of changes can raise one Reset
 * notification instead of one event per change. Batching works only when BatchNotification is
 * true. SuspendNotifications sets a flag, the overridden insert, remove, move, clear and set
 * methods count changes while it is set, and OnCollectionChanged drops events while it is set.
 * ResumeNotifications clears the flag and raises a single Reset if anything was counted. AddRange
 * and RemoveRange wrap their loops in that suspend/resume pair, and the Count and indexer
 * property-change events still come from the base class during a suspension.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace NormeVex.Collections
{
    public class ObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        private bool suspended;
        private int suspendedCount;

        public ObservableCollection()
            : base()
        {
            // Each constructor turns batching off, so AddRange and RemoveRange raise one event per
            // item until a caller sets BatchNotification to true.
            this.BatchNotification = false;
        }

        public ObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
            this.BatchNotification = false;
        }

        public ObservableCollection(List<T> list)
            : base(list)
        {
            this.BatchNotification = false;
        }

        public void AddRange(IEnumerable<T> items)
        {
            // An array argument is reused as is and any other sequence is materialised once; a
            // null argument throws here. An empty input returns before any suspend, so no event is
            // raised.
            var array = items as T[] ?? items.ToArray();

            if (!array.Any())
            {
                return;
            }

            this.SuspendNotifications();

            foreach (var item in array.ToList())
            {
                this.Add(item);
            }

            this.ResumeNotifications();
        }

        public void SuspendNotifications()
        {
            // Suspensions do not nest: a second call while suspended keeps the running count, and
            // the first Resume ends the suspension for every caller.
            if (!this.BatchNotification || this.suspended)
            {
                return;
            }

            this.suspended = true;
            this.suspendedCount = 0;
        }

        public void ResumeNotifications()
        {
            if (!this.BatchNotification || !this.suspended)
            {
                return;
            }

            // The flag must be cleared before raising Reset, or OnCollectionChanged below would
            // swallow it. Example: with batching on, AddRange of three items counts 3 and
            // listeners get one Reset, which carries no items, so they must re-read the whole
            // list.
            this.suspended = false;

            if (this.suspendedCount > 0)
            {
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Reset));
            }
        }

        protected override void InsertItem(int index, T item)
        {
            if (this.suspended)
            {
                this.suspendedCount++;
            }

            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            if (this.suspended)
            {
                this.suspendedCount++;
            }

            base.RemoveItem(index);
        }

        public void RemoveRange(IEnumerable<T> items)
        {
            var array = items as T[] ?? items.ToArray();

            if (!array.Any())
            {
                return;
            }

            this.SuspendNotifications();

            foreach (var item in array.ToList())
            {
                // Remove drops the first equal element; an item not in the collection is skipped
                // and not counted, so if none is found no Reset is raised.
                this.Remove(item);
            }

            this.ResumeNotifications();
        }

        public void ForEach(Action<T> action)
        {
            // Walks the inner list directly, so no notifications are involved, and changing this
            // collection from inside the action makes the enumeration throw.
            foreach (var item in this.Items)
            {
                action(item);
            }
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            if (this.BatchNotification && this.suspended)
            {
                this.suspendedCount++;
            }

            base.MoveItem(oldIndex, newIndex);
        }

        protected override void ClearItems()
        {
            if (this.BatchNotification && this.suspended)
            {
                this.suspendedCount++;
            }

            base.ClearItems();
        }

        protected override void SetItem(int index, T item)
        {
            if (this.BatchNotification && this.suspended)
            {
                this.suspendedCount++;
            }

            base.SetItem(index, item);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!this.BatchNotification || !this.suspended)
            {
                base.OnCollectionChanged(e);
            }
        }

        public Boolean BatchNotification { get; set; }
    }
}
