/*
 * Checks the NormeVex observable collections: batched range changes against one event per item,
 * suspended notifications, and ObservableItemCollection passing on property changes of the items
 * it holds. Each test records the events in a list and compares the whole list at the end.
 */
using System.Collections.Generic;
using NormeVex;
using NormeVex.Collections;
using Xunit;

namespace SuperTicker.Tests.NormeVex
{
    public class CollectionTests
    {
        [Fact]
        public void BatchedRangesRaiseOneResetAndUnbatchedRaiseOneEventPerItem()
        {
            // With BatchNotification on, a range that changes the list raises a single Reset, and
            // a range that changes nothing raises no event.
            var items = new ObservableCollection<int> { BatchNotification = true };
            var events = new List<string>();
            items.CollectionChanged += (s, e) => events.Add(e.Action.ToString());

            items.AddRange(new[] { 1, 2, 3, 4 });
            // Removing 2, 9 and 3 removes 2 and 3 and skips 9, which is absent, leaving 1 and 4.
            items.RemoveRange(new[] { 2, 9, 3 });
            items.RemoveRange(new[] { 9 }); // nothing removed: no event
            items.AddRange(new int[0]);
            Assert.Equal(new[] { "Reset", "Reset" }, events);
            Assert.Equal(new[] { 1, 4 }, items);

            // Between Suspend and Resume, any number of changes give one Reset; a second Suspend
            // does not nest, so one Resume ends the batch.
            items.SuspendNotifications();
            items.SuspendNotifications(); // batches do not nest
            items.Add(5);
            items.Move(0, 2);
            items[0] = 7;
            items.ResumeNotifications();
            items.Add(6); // the first Resume ended the batch
            Assert.Equal(new[] { "Reset", "Reset", "Reset", "Add" }, events);

            events.Clear();
            // With batching off, each item of a range raises its own Add or Remove.
            items.BatchNotification = false;
            items.AddRange(new[] { 8, 9 });
            items.RemoveRange(new[] { 8, 9 });
            Assert.Equal(new[] { "Add", "Add", "Remove", "Remove" }, events);
        }

        [Fact]
        public void ItemCollectionRelaysChangesOfItemsItHolds()
        {
            var first = new StringPair("a", "1");
            var second = new StringPair("b", "2");
            var items = new ObservableItemCollection<StringPair> { BatchNotification = true };
            var changes = new List<string>();
            items.ItemPropertyChanged += (s, e) => changes.Add(((StringPair)s).Key + "." + e.PropertyName);

            // A batched AddRange still hooks each item's PropertyChanged, even though the
            // collection itself raises only a Reset.
            items.AddRange(new[] { first, second }); // hooked though the batch raises only a Reset
            first.Value = "10";
            second.Key = "B";
            // Removing an item unhooks it, and adding null is accepted without hooking anything.
            items.Remove(first);
            first.Value = "11"; // no longer held
            items.Add(null);
            Assert.Equal(new[] { "a.Value", "B.Key" }, changes);

            var later = new List<string>();
            // The list and array constructors both hook their items; Clear unhooks them in held,
            // while copied goes on reporting.
            var held = new ObservableItemCollection<StringPair>(new List<StringPair> { first });
            var copied = new ObservableItemCollection<StringPair>(new[] { first });
            held.ItemPropertyChanged += (s, e) => later.Add("held");
            copied.ItemPropertyChanged += (s, e) => later.Add("copied");
            first.Value = "12"; // items given to the constructor are hooked
            held.Clear();
            first.Value = "13"; // Clear lets them go
            Assert.Equal(new[] { "held", "copied", "copied" }, later);
        }
    }
}
