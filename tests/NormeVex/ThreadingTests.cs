/*
 * Tests the library's threading helpers: TaskThread's callbacks and timed pulses, MonitorThread's
 * start, wake, interval and stop cycle, EventManager's signalling of handles by id, and Trigger's
 * counting of signals. Every callback reports into a BlockingCollection, so the test thread can
 * wait for each event in order with a time bound instead of sleeping. Several checks allow extra
 * in-flight events before a stop or shutdown appears, because worker threads may already be busy
 * when the stop is requested.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using NormeVex;
using NormeVex.Synchronization;
using Xunit;

namespace SuperTicker.Tests.NormeVex
{
    public class ThreadingTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Takes the next event and asserts it equals expected; if the wait times out, the failure
        /// message names the event that was awaited.
        /// </summary>
        private static void Next(BlockingCollection<string> events, string expected)
        {
            string got;
            Assert.True(events.TryTake(out got, Wait), "waiting for " + expected);
            Assert.Equal(expected, got);
        }

        [Fact]
        public void TaskThreadRunsStartPulseStopAndTermOnItsThread()
        {
            var events = new BlockingCollection<string>();
            // The name passed here becomes the worker thread's name, which OnStart reads from
            // Thread.CurrentThread.
            var thread = new TaskThread("NormeVexTest")
            {
                OnStart = () => events.Add("start " + Thread.CurrentThread.Name),
                OnStop = () => events.Add("stop"),
                OnPulse = c => { events.Add("pulse " + c); if ("boom".Equals(c)) throw new Exception("boom"); },
                OnTerm = () => events.Add("term"),
            };
            using (thread)
            {
                thread.Pulse("a"); // explicit pulses run before Start too
                Next(events, "pulse a");
                thread.Pulse("boom"); // a throwing callback does not end the loop
                Next(events, "pulse boom");

                thread.FrequencyFunc = () => 50; // wins over Frequency (-1)
                thread.Start();
                Next(events, "start NormeVexTest");
                Assert.True(thread.IsThreadRunning);
                Next(events, "pulse "); // timed pulses carry no context
                Next(events, "pulse ");

                thread.Stop();
                string got;
                while (events.TryTake(out got, Wait) && got != "stop") Assert.Equal("pulse ", got);
                Assert.Equal("stop", got);
                Assert.False(thread.IsThreadRunning);
                thread.Pulse("b"); // an explicit pulse while stopped brings no timed pulses back
                Next(events, "pulse b");
                // At 50 ms per pulse, a 300 ms sleep gives about six intervals for a stray timed
                // pulse to appear.
                Thread.Sleep(300);
                Assert.Empty(events); // no timed pulses while stopped
            }
            // Leaving the using block disposes the thread, and that is what runs OnTerm.
            Next(events, "term");
        }

        [Fact]
        public void MonitorThreadWorksOnWakeAndIntervalUntilStopped()
        {
            var events = new BlockingCollection<string>();
            // The interval starts at ten minutes (600000 ms), so the first work can only come from
            // Wake.
            var monitor = new MonitorThread
            {
                Interval = 600000,
                OnStartup = (m, c) => events.Add("startup " + c),
                OnWork = (m, c) => events.Add("work " + c),
                OnShutdown = (m, c) => events.Add("shutdown " + c),
            };
            Assert.True(monitor.Start("ctx"));
            Assert.False(monitor.Start("other")); // already running
            Next(events, "startup ctx");
            // Set before Wake; the repeated work events that follow show the shorter interval
            // governs the later waits.
            monitor.Interval = 50;
            monitor.Wake(); // ends the long wait at once
            Next(events, "work ctx");
            Next(events, "work ctx"); // then the short interval repeats the work
            Next(events, "work ctx");

            monitor.Stop();
            string got;
            // Work already started may finish after Stop, so extra work events are skipped until
            // shutdown appears.
            while (events.TryTake(out got, Wait) && got == "work ctx") { }
            Assert.Equal("shutdown ctx", got);

            Assert.True(monitor.Start("again")); // a stopped monitor starts anew
            Next(events, "startup again");
            // Dispose also stops a running monitor, and OnShutdown receives the context from the
            // latest Start.
            monitor.Dispose();
            while (events.TryTake(out got, Wait) && got == "work again") { }
            Assert.Equal("shutdown again", got);
        }

        [Fact]
        public void MonitorThreadWorkerKeepsItsOwnStopAndOutlivesAThrowingWork()
        {
            // Repeated five times because the back-to-back stop and start below race against the
            // first worker thread.
            for (int i = 0; i < 5; i++)
            {
                var events = new BlockingCollection<string>();
                var monitor = new MonitorThread
                {
                    Interval = 600000,
                    OnStartup = (m, c) => events.Add("startup " + c),
                    OnShutdown = (m, c) => events.Add("shutdown " + c),
                };
                monitor.Start("a");
                // The test expects the worker for "a" to still see its own stop and shut down with
                // "a" while a second worker starts with "b".
                monitor.Stop(); // at once, mostly before the first worker runs
                monitor.Start("b");
                var got = new List<string>();
                string e;
                while (got.Count < 3 && events.TryTake(out e, Wait)) got.Add(e);
                // Sorted because the two workers' events can interleave in any order.
                got.Sort(StringComparer.Ordinal);
                Assert.Equal(new[] { "shutdown a", "startup a", "startup b" }, got);

                // Assigned while running; the test expects each wake to call whichever OnWork is
                // current.
                monitor.OnWork = (m, c) => { events.Add("work " + c); throw new InvalidOperationException(); };
                monitor.Wake();
                Next(events, "work b");
                monitor.Wake(); // still working after a throw
                Next(events, "work b");
                monitor.Dispose();
                Next(events, "shutdown b");
            }
        }

        [Fact]
        public void EventManagerSetsEveryHandleRegisteredUnderTheId()
        {
            // Fresh GUIDs keep these ids apart from any others, because EventManager is used
            // through static calls.
            string id = Guid.NewGuid().ToString(), other = Guid.NewGuid().ToString();
            var first = new AutoResetEvent(false);
            var second = new AutoResetEvent(false);
            EventManager.RegisterEvent(id, first);
            EventManager.RegisterEvent(id, second);
            EventManager.SignalEvent(other); // unknown id: nothing happens
            EventManager.SignalEvent(id);
            // WaitOne(0) only polls. On an AutoResetEvent a true result also resets it, so the
            // checks below start from unsignalled.
            Assert.True(first.WaitOne(0) && second.WaitOne(0));

            EventManager.UnregisterEvent(id, first);
            EventManager.SignalEvent(id);
            Assert.False(first.WaitOne(0));
            Assert.True(second.WaitOne(0));
            // Cleanup; unregistering under an id that never had this handle is expected not to
            // throw.
            EventManager.UnregisterEvent(id, second);
            EventManager.UnregisterEvent(other, second);
        }

        [Fact]
        public void TriggerFiresWhenEverySignalIsCompleteOrItsReadyWaitTimesOut()
        {
            using (var trigger = new Trigger())
            {
                // Each CreateSignal adds one participant that must complete before the trigger
                // counts as ready.
                var worker = trigger.CreateSignal();
                var waiter = trigger.CreateSignal();
                var result = new BlockingCollection<bool>();
                new Thread(() => result.Add(waiter.WaitForSignal(Wait))).Start(); // waiting completes its own work
                worker.WorkComplete();
                worker.WorkComplete(); // repeated: counted once
                // Waits until both signals are complete, including the waiter's once its thread
                // enters WaitForSignal, and then fires.
                trigger.SignalWhenReady(Wait);
                Assert.True(trigger.IsReady && trigger.IsFired);
                bool fired;
                Assert.True(result.TryTake(out fired, Wait) && fired);
                // A fired trigger stays signalled, so even a zero timeout succeeds.
                Assert.True(trigger.WaitForSignal(TimeSpan.Zero));
            }

            using (var trigger = new Trigger())
            {
                trigger.CreateSignal(); // never completed
                // Waiting on the trigger itself does not fire it; with one signal still open it
                // just times out.
                Assert.False(trigger.WaitForSignal(TimeSpan.FromMilliseconds(50)));
                trigger.SignalWhenReady(TimeSpan.FromMilliseconds(50)); // times out, then fires anyway
                Assert.False(trigger.IsReady);
                Assert.True(trigger.IsFired);
            }

            // Not in a using block, so Dispose can be called explicitly before the checks.
            var idle = new Trigger();
            idle.Dispose(); // disposing an unfired trigger fires it, releasing its waiters
            Assert.True(idle.IsFired && idle.WaitForSignal(TimeSpan.Zero));
        }
    }
}
