/*
 * Tests the view-model base classes: dispatcher helpers, the refresh cycle with its IsRefreshing
 * flag, batched collection updates, undo and redo stacks, the rolling log history, and confirm and
 * close requests passed to an attached view. Small subclasses expose protected members. The Model
 * subclass instruments DoRefresh with a gate event and counters, so a test can hold a refresh open
 * and see how other calls are treated while it runs. Every blocking wait is bounded by the shared
 * Wait span, so a hang fails the test instead of stalling the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Threading;
using NormeVex.Collections;
using NormeVex.ViewModel;
using Xunit;

namespace SuperTicker.Tests.NormeVex
{
    public class ViewModelTests
    {
        /// <summary>
        /// Upper bound for every blocking wait here, used by the gate inside DoRefresh and by
        /// WaitFor.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Entered is counted before DoRefresh blocks on Gate and Runs after it, so Entered greater
        /// than Runs means a refresh is in progress. A set Fault is thrown only after the run is
        /// counted.
        /// </summary>
        private class Model : ModelBase
        {
            /// <summary>
            /// Starts signalled so refreshes run straight through. Tests Reset it to hold a refresh
            /// inside DoRefresh and Set it to release that refresh.
            /// </summary>
            public ManualResetEvent Gate = new ManualResetEvent(true);
            /// <summary>
            /// Changed with Interlocked because refreshes may run on worker threads while the test
            /// thread reads the counts.
            /// </summary>
            public int Runs, Entered;
            public Exception Fault;

            protected override void DoRefresh()
            {
                Interlocked.Increment(ref Entered);
                // If the gate stays closed, WaitOne gives up after Wait and the refresh carries
                // on, so a stuck test still finishes.
                Gate.WaitOne(Wait);
                Interlocked.Increment(ref Runs);
                // Thrown after Runs is incremented, so a faulting run still counts as a run.
                if (Fault != null) throw Fault;
            }
        }

        /// <summary>
        /// Polls every 10 ms until done is true or the deadline passes, then asserts done once more
        /// so a timeout fails the test.
        /// </summary>
        private static void WaitFor(Func<bool> done)
        {
            var end = DateTime.UtcNow + Wait;
            while (!done() && DateTime.UtcNow < end) Thread.Sleep(10);
            Assert.True(done());
        }

        [Fact]
        public void InvokeAndScheduleRunInlineWithoutADispatcherOrOnTheDispatchersThreadAndQueueTaskDoesNot()
        {
            // Mono's WindowsBase cannot marshal to another thread's Dispatcher: that path is followed, not run.
            var model = new Model();
            int me = Thread.CurrentThread.ManagedThreadId, ran = 0;
            // No dispatcher is attached to this model, so the function is expected to run on the
            // calling thread and its value to come back.
            Assert.Equal(me, model.InvokeAction(() => Thread.CurrentThread.ManagedThreadId));
            // ran is checked right away with no wait, so this call must also run inline.
            model.ScheduleAction(() => ran = Thread.CurrentThread.ManagedThreadId);
            Assert.Equal(me, ran);

            // CurrentDispatcher belongs to this thread, so calls made through it are already on
            // the dispatcher's thread and run inline.
            var own = Dispatcher.CurrentDispatcher;
            Assert.Equal(me, ModelBase.InvokeAction(own, () => Thread.CurrentThread.ManagedThreadId));
            // A null function gives default(int), which is 0.
            Assert.Equal(0, ModelBase.InvokeAction<int>(own, null));
            // An exception from an inline action reaches the caller unchanged.
            Assert.Throws<InvalidOperationException>(() => ModelBase.InvokeAction(own, new Action(() => throw new InvalidOperationException())));
            ran = 0;
            ModelBase.ScheduleAction(own, () => ran = 1);
            Assert.Equal(1, ran);

            var queued = new ManualResetEvent(false);
            // QueueTask returns before its action runs, on another thread, so the event is needed
            // to know when it has finished.
            ModelBase.QueueTask(() => { ran = Thread.CurrentThread.ManagedThreadId; queued.Set(); });
            Assert.True(queued.WaitOne(Wait));
            Assert.NotEqual(me, ran);
        }

        [Fact]
        public void RefreshRunsOnceDropsCallsWhileRunningAndSkipsPostStepOnFault()
        {
            var model = new Model();
            var flags = new List<bool>();
            // Records the flag's value at each change, so the list shows the order true then
            // false.
            model.PropertyChanged += (s, e) => { if (e.PropertyName == "IsRefreshing") flags.Add(model.IsRefreshing); };
            int posts = 0;
            // With false as the second argument the call is synchronous: the flags, Runs and posts
            // are all final when it returns.
            model.Refresh(() => posts++, false);
            Assert.Equal(new[] { true, false }, flags);
            Assert.Equal(1, model.Runs);
            Assert.Equal(1, posts);

            // async: returns at once; calls made while it runs are dropped
            model.Gate.Reset();
            var done = new ManualResetEvent(false);
            // The default form returns at once; the post step sets done to signal that the refresh
            // has finished.
            model.Refresh(() => done.Set());
            // Waits until the refresh is really running, so the next two calls arrive while it is
            // still in progress.
            WaitFor(() => model.IsRefreshing);
            model.Refresh(() => posts += 100, false);
            // Both calls are dropped, whether synchronous or not: posts never gains 100 and Runs
            // ends at 2, not 4.
            model.Refresh(() => posts += 100);
            model.Gate.Set();
            Assert.True(done.WaitOne(Wait));
            // Gives any refresh that was queued instead of dropped time to run, so the counts
            // below would catch it.
            Thread.Sleep(200);
            Assert.Equal(2, model.Runs);
            Assert.Equal(1, posts);

            // postStep may start another refresh; its own exception reaches the caller
            Assert.Equal("post", Assert.Throws<Exception>(() => model.Refresh(() => model.Refresh(() => throw new Exception("post"), false), false)).Message);
            Assert.Equal(4, model.Runs);

            model.Fault = new InvalidOperationException();
            // A fault in DoRefresh comes out of a synchronous call. The flag is still reset, and
            // the post step is skipped, so posts stays at 1.
            Assert.Throws<InvalidOperationException>(() => model.Refresh(() => posts++, false));
            Assert.False(model.IsRefreshing);
            Assert.Equal(1, posts);
        }

        [Fact]
        public void RefreshesCalledAtOnceFromTwoThreadsRunOnlyOneAndKeepItsFlag()
        {
            var model = new Model();
            // Many rounds make it likely that the two threads' calls truly overlap at least once.
            for (int round = 0; round < 300; round++)
            {
                model.Gate.Reset();
                // Entered is reset each round because only this round's entries matter.
                model.Entered = 0;
                int ready = 0, left = 0;
                var threads = Enumerable.Range(0, 2).Select(i => new Thread(() =>
                {
                    Interlocked.Increment(ref ready);
                    // A spin barrier, so both Refresh calls start as close together as possible.
                    while (Volatile.Read(ref ready) < 2) { }
                    model.Refresh(null, false);
                    Interlocked.Increment(ref left);
                })).ToList();
                threads.ForEach(t => t.Start());
                // Each thread either enters DoRefresh and blocks at the gate or returns from a
                // dropped call. A sum of 2 means both calls have been settled while the gate is
                // still closed.
                Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref model.Entered) + Volatile.Read(ref left) == 2, Wait));
                Assert.Equal(1, model.Entered);
                // Exactly one call ran, and the dropped call must not clear the flag set by the
                // one still running.
                Assert.True(model.IsRefreshing);
                model.Gate.Set();
                // Joining before the next round makes sure the model is idle when the gate is
                // Reset again.
                threads.ForEach(t => t.Join());
            }
        }

        [Fact]
        public void UpdateCollectionReplacesOrAppendsWithOneResetPerBatch()
        {
            var model = new Model();
            // With batch notification on, the test expects Reset events instead of one event per
            // item.
            var items = new ObservableCollection<int>(new[] { 1, 2 }) { BatchNotification = true };
            var events = new List<string>();
            items.CollectionChanged += (s, e) => events.Add(e.Action.ToString());
            model.UpdateCollection(items, new[] { 3, 4, 5 });
            Assert.Equal(new[] { 3, 4, 5 }, items);
            // Replacing the contents raises exactly two Reset notifications and no Add or Remove
            // notifications.
            Assert.Equal(new[] { "Reset", "Reset" }, events);
            // With true as the third argument the new items are appended to the old ones.
            model.UpdateCollection(items, new[] { 6 }, true);
            Assert.Equal(new[] { 3, 4, 5, 6 }, items);
        }

        private class Doc : UndoModelBase<List<string>>
        {
            public Doc() : base(new List<string>()) { }
        }

        [Fact]
        public void UndoAndRedoReplayTrackedActionsInOrder()
        {
            var doc = new Doc();
            var flags = new List<string>();
            // Records each CanUndo or CanRedo change together with the value it has when notified.
            doc.PropertyChanged += (s, e) => flags.Add(e.PropertyName + "=" + (e.PropertyName == "CanUndo" ? doc.CanUndo : doc.CanRedo));
            Action<string> add = text =>
            {
                doc.Data.Add(text);
                // The edit is made first, then tracked: undo removes the text and redo adds it
                // back.
                doc.Track(new UndoAction(text, null, () => doc.Data.Remove(text), () => doc.Data.Add(text)));
            };
            add("a");
            add("b");
            // Each Track raises CanUndo and then CanRedo, even when a value does not change.
            Assert.Equal(new[] { "CanUndo=True", "CanRedo=False", "CanUndo=True", "CanRedo=False" }, flags);

            doc.Undo();
            doc.Undo();
            Assert.Empty(doc.Data);
            Assert.False(doc.CanUndo);
            doc.Undo(); // nothing left: no change
            // After b and then a are undone, a, the last one undone, comes first when the redo
            // stack is enumerated.
            Assert.Equal(new[] { "a", "b" }, doc.RedoStack.Select(x => x.Name));
            doc.Redo();
            Assert.Equal(new[] { "a" }, doc.Data);
            Assert.True(doc.CanUndo && doc.CanRedo);

            // Tracking a new action empties the redo history, so the Redo below changes nothing
            // and Data stays a, c.
            add("c"); // a new action clears the redo history
            Assert.False(doc.CanRedo);
            doc.Redo();
            Assert.Equal(new[] { "a", "c" }, doc.Data);

            // The null entry goes on top of a and c. Undo removes it without changing Data and
            // without adding anything to redo, which leaves two entries.
            doc.Track(null); // a null entry is dropped by Undo
            doc.Undo();
            Assert.Equal(2, doc.UndoStack.Count);
            Assert.False(doc.CanRedo);

            var log = new List<string>();
            // Context is "old" when the action is tracked and "new" before undo. The log shows
            // that the delegates receive the context current at the time they run.
            var ctx = new ContextualUndoAction("ctx", null, c => log.Add("undo " + c), c => log.Add("redo " + c)) { Context = "old" };
            doc.Track(ctx);
            ctx.Context = "new";
            doc.Undo();
            doc.Redo();
            Assert.Equal(new[] { "undo new", "redo new" }, log);
            // A default-constructed action has no delegates, and ApplyUndo then returns without
            // throwing.
            new ContextualUndoAction().ApplyUndo(); // no delegate: nothing happens
        }

        /// <summary>
        /// Exposes the protected log and close members. Inside this class the name hides
        /// System.Console.
        /// </summary>
        private class Console : CloseableLogModelBase
        {
            public void Write(string message) { Log(message); }
            public bool Confirm(string message) { return RequestConfirmClose(message); }
            public bool Close(bool? result) { return RequestClose(result); }
        }

        private class Dialog : CloseableModelBase
        {
            public bool Confirm(string message) { return RequestConfirmClose(message); }
            public bool Close(bool? result) { return RequestClose(result); }
        }

        /// <summary>
        /// A fake ICloseable that records the question asked, answers with Answer, and counts calls
        /// to Close.
        /// </summary>
        private class View : ICloseable
        {
            public bool IsDialog { get; set; }
            public bool? DialogResult { get; set; }
            public bool Answer;
            public string Asked;
            public int Closed;
            public bool ConfirmClose(string message) { Asked = message; return Answer; }
            public void Close() { Closed++; }
        }

        [Fact]
        public void LogHistoryKeepsTheNewestWholeLinesWithin4096Characters()
        {
            var console = new Console();
            for (int i = 0; i < 120; i++)
                console.Write(string.Format("message {0:D3} {1}", i, new string('x', 40)));
            // The history is updated asynchronously, so the test polls until the last message
            // appears.
            WaitFor(() => console.LogHistory != null && console.LogHistory.Contains("message 119"));

            var history = console.LogHistory;
            var lines = history.Split(new[] { "\r\n" }, StringSplitOptions.None);
            // Every line ends with CRLF, so splitting leaves an empty last element.
            Assert.Equal("", lines.Last());
            // Each kept line is whole: some prefix, then ": ", then the full message.
            Assert.All(lines.Take(lines.Length - 1), l => Assert.Matches(@"^.+: message \d{3} x{40}$", l));
            var first = int.Parse(Regex.Match(lines[0], @"message (\d{3})").Groups[1].Value);
            // For example, if the first kept line is 050, there must be 70 lines, running 050 to
            // 119 with no gaps.
            Assert.Equal(120 - first, lines.Length - 1); // consecutive up to the newest
            Assert.True(history.Length <= 4096);
            // All lines have the same length, so the first line's length plus CRLF stands for the
            // next older line. That line would exceed 4096, which shows no whole line was dropped
            // that could have fitted.
            Assert.True(history.Length + lines[0].Length + 2 > 4096); // one more line would not fit
        }

        [Fact]
        public void CloseableModelsConfirmAndCloseThroughTheirView()
        {
            var dialog = new Dialog();
            var console = new Console();
            // Each tuple holds Confirm, Close and a setter for Closeable, so both base classes go
            // through the same steps.
            var models = new[]
            {
                Tuple.Create<Func<string, bool>, Func<bool?, bool>, Action<ICloseable>>(dialog.Confirm, dialog.Close, v => dialog.Closeable = v),
                Tuple.Create<Func<string, bool>, Func<bool?, bool>, Action<ICloseable>>(console.Confirm, console.Close, v => console.Closeable = v),
            };
            foreach (var m in models)
            {
                // With no view attached, confirmation counts as given and closing reports false.
                Assert.True(m.Item1("unsaved")); // nothing attached counts as confirmed
                Assert.False(m.Item2(true)); // nothing to close

                var view = new View { IsDialog = true };
                m.Item3(view);
                // With a view attached, the question is passed to the view, and the view's answer
                // false is returned.
                Assert.False(m.Item1("unsaved"));
                Assert.Equal("unsaved", view.Asked);
                view.Answer = true;
                Assert.True(m.Item1("again"));
                Assert.True(m.Item2(true));
                // A view with IsDialog set receives the result and one call to Close.
                Assert.Equal(true, view.DialogResult);
                Assert.Equal(1, view.Closed);

                var window = new View { DialogResult = false };
                m.Item3(window);
                Assert.True(m.Item2(true));
                // A view that is not a dialog keeps its own DialogResult but is still closed once.
                Assert.Equal(false, window.DialogResult); // only dialogs get a result
                Assert.Equal(1, window.Closed);
            }
        }
    }
}
