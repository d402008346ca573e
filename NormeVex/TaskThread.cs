/*
 * Runs callbacks on one dedicated thread driven by four auto-reset events: index 0 ends the
 * thread, 1 is Stop, 2 is Start and 3 is Pulse. The thread calls OnInit once and then loops on
 * WaitAny. Start calls OnStart and switches to timed waits whose length comes from GetIdleTime,
 * each timeout or Pulse calls OnPulse, and Stop calls OnStop and goes back to waiting without a
 * timeout. Every callback runs on the worker thread, and its exceptions are logged, not rethrown.
 * Pulse passes a context object through a single slot guarded by pulseContextLock.
 */
using MineRia;
using System;
using System.Threading;

namespace NormeVex
{
    public class TaskThread : IDisposable
    {
        private AutoResetEvent[] timerEvents;
        private Thread timerThread;
        private object pulseContext;
        private object pulseContextLock = new object();
        public TaskThread(string threadName = null, ApartmentState apartmentState = ApartmentState.MTA)
        {
            // -1 is the infinite timeout for WaitAny, so until Frequency or FrequencyFunc gives a
            // value, Start brings no timed pulses; any value below -1 makes WaitAny throw.
            this.Frequency = -1;

            this.timerEvents = new AutoResetEvent[]
                {
                    new AutoResetEvent(false),
                    new AutoResetEvent(false), 
                    new AutoResetEvent(false),
                    new AutoResetEvent(false)
                };

            // The thread starts before the constructor returns and reads OnInit once at startup,
            // so an OnInit assigned after construction may already have been checked.
            this.timerThread = new Thread(this.ThreadFunc);
            this.timerThread.SetApartmentState(apartmentState);
            this.timerThread.Name = threadName ?? "TaskThread";
            this.timerThread.Start();
        }

        public void Dispose()
        {
            // kill timerThread
            this.timerEvents[0].Set();

            // Waits up to five seconds for the loop and OnTerm to finish; on timeout it only logs
            // and returns with the thread still running.
            if (this.timerThread.IsAlive && !this.timerThread.Join(TimeSpan.FromSeconds(5)))
            {
                ErrorLog.Log(ErrorLogType.Error, "TaskThread.Dispose", "TimerThread.Join timed out!");
            }
        }

        public string ThreadName { get { return this.timerThread != null ? this.timerThread.Name : "NULL"; } }

        public bool IsThreadRunning { get; private set; }

        public Func<int> FrequencyFunc { get; set; }

        public int Frequency { get; set; }

        public Action OnInit { get; set; }

        public Action OnStart { get; set; }

        public Action OnStop { get; set; }

        public Action<object> OnPulse { get; set; }

        public Action OnTerm { get; set; }

        /// <summary>
        /// use WaitAny amongst timerEvent to ensure frequent Starts and Stops won't be missed
        /// </summary>
        private void ThreadFunc()
        {
            ErrorLog.Log(ErrorLogType.Detailed, "TaskThread.ThreadFunc.Start");

            /* caller initialization */
            if (this.OnInit != null)
            {
                try
                {
                    this.OnInit();
                }
                catch (Exception ex)
                {
                    ErrorLog.Log("TaskThread.ThreadFunc.OnInit", ex);
                }
            }

            /* wait indefinitely until started or pulsed */
            int timeout = -1;

            int eventIndex;
            // When several events are set, WaitAny returns the lowest index, so a pending
            // terminate beats Stop, and Stop beats Start. A timeout returns
            // WaitHandle.WaitTimeout, which falls to the default branch and counts as a pulse.
            while ((eventIndex = WaitHandle.WaitAny(this.timerEvents, timeout)) != 0)
            {
                switch (eventIndex)
                {
                    case 1: // Stop
                        {
                            this.IsThreadRunning = false;
                            timeout = -1;

                            if (this.OnStop != null)
                            {
                                try
                                {
                                    this.OnStop();
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.Log("TaskThread.ThreadFunc.OnStop", ex);
                                }
                            }
                            break;
                        }
                    case 2: // Start
                        {
                            this.IsThreadRunning = true;

                            if (this.OnStart != null)
                            {
                                try
                                {
                                    this.OnStart();
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.Log("TaskThread.ThreadFunc.OnStart", ex);
                                }
                            }

                            // Read after OnStart, so a frequency set inside OnStart takes effect
                            // at once; a repeated Start while running calls OnStart again and
                            // restarts the wait.
                            timeout = this.GetIdleTime();
                            break;
                        }
                    default: // Regular Pulse
                        {
                            var pulseAction = this.OnPulse;
                            if (pulseAction != null)
                            {
                                object context = null;
                                lock (this.pulseContextLock)
                                {
                                    // Taking and clearing the slot means a timed pulse gets null
                                    // unless Pulse supplied a context since the previous pulse.
                                    context = this.pulseContext;
                                    this.pulseContext = null;
                                }
                                try
                                {
                                    pulseAction(context);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.Log("TaskThread.ThreadFunc.OnPulse", ex);
                                }
                            }

                            // A pulse while stopped (or before Start) brings no timed pulses back.
                            timeout = this.IsThreadRunning ? this.GetIdleTime() : -1;
                            break;
                        }
                }
            }

            // Kill
            if (this.OnTerm != null)
            {
                try
                {
                    this.OnTerm();
                }
                catch (Exception ex)
                {
                    ErrorLog.Log("TaskThread.ThreadFunc.OnTerm", ex);
                }
            }

            ErrorLog.Log(ErrorLogType.Detailed, "TaskThread.ThreadFunc.Exit");
        }

        /// <summary>
        /// FrequencyFunc, when set, wins over Frequency and is called on every Start and pulse, so
        /// a changed value applies to the next wait. The wait restarts only after OnPulse returns,
        /// so pulses are spaced by the callback's run time plus this idle time in milliseconds.
        /// </summary>
        private int GetIdleTime()
        {
            int time = -1;
            if (this.FrequencyFunc != null)
            {
                time = this.FrequencyFunc();
            }
            else
            {
                time = this.Frequency;
            }

            return time;
        }

        public void Start()
        {
            this.timerEvents[2].Set();
        }

        public void Stop()
        {
            this.timerEvents[1].Set();
        }

        public void Pulse(object context = null)
        {
            lock (this.pulseContextLock)
            {
                // Only the last context is kept, and an auto-reset event stays set once: Pulse(a)
                // then Pulse(b) before the thread wakes gives one OnPulse call with b.
                this.pulseContext = context;
            }
            this.timerEvents[3].Set();
        }
    }
}
