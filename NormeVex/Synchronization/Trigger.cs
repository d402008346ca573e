/*
 * Coordinates a group of workers with one owner. Each CreateSignal registers an outstanding
 * signal. When every registered signal reports WorkComplete, directly or through its
 * WaitForSignal, the list empties and the ready event is set. The owner then calls
 * SignalWhenReady, which waits for readiness and sets the signal event, releasing everyone blocked
 * in WaitForSignal. workInProgressLock guards the list and the ready event's disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using MineRia;

namespace NormeVex.Synchronization
{
	public class Trigger : IDisposable
	{
		/// <summary>
		/// Shared by all triggers, so each new trigger gets the next id, starting at 1.
		/// </summary>
		private static uint sTriggerIndex;
		/// <summary>
		/// Also shared by all triggers, so signal ids are unique across triggers, not per trigger.
		/// </summary>
		private static uint signalIndex;

		private readonly ManualResetEvent readyEvent;
		private readonly ManualResetEvent signalEvent;

		public Trigger()
		{
			Id = ++sTriggerIndex;
			signalEvent = new ManualResetEvent(false);
			readyEvent = new ManualResetEvent(false);
		}

		public void Dispose()
		{
			// WaitOne(0) polls without blocking; false means the trigger never fired.
			if (!signalEvent.WaitOne(0))
			{
				ErrorLog.Log(ErrorLogType.Warning, String.Format("Trigger({0}) being disposed without being set!", Id));
				// Setting the event first means waiters wake up instead of sitting out their
				// timeout.
				ForceSignal();
			}

			signalEvent.Dispose();
			lock (workInProgressLock)
			{
				// A signal completed after this finds nothing left to remove, so it never sets the
				// disposed readyEvent.
				workInProgress.Clear();
				readyEvent.Dispose();
			}
		}

		public void SignalWhenReady(TimeSpan? timeout)
		{
			WaitForReady(timeout);
			ForceSignal();
		}

		private void WaitForReady(TimeSpan? timeout)
		{
			using (new FunctionTimer("Trigger.WaitForReady"))
			{
				lock (workInProgressLock)
				{
					// With no signals registered, no WorkComplete call would ever set ready, so it
					// is set here to avoid waiting for nothing.
					if (workInProgress.Count == 0)
					{
						ErrorLog.Log(ErrorLogType.Debug, String.Format("Trigger({0}).WaitForReady with no work in progress!", Id));
						ForceReady();
					}
				}

				if (!readyEvent.WaitOne(timeout != null ? timeout.Value : default(TimeSpan)))
				{
					ErrorLog.Log(ErrorLogType.Warning, String.Format("Trigger({0}).WaitForReady timed out!", Id));
				}
			}
		}

		public ISignal CreateSignal()
		{
			// The signal joins the list before the caller receives it, so the trigger cannot turn
			// ready before this work is counted.
			var signal = new Signal(this, ++signalIndex);
			lock (workInProgressLock)
			{
				workInProgress.Add(signal);
			}
			return signal;
		}

		private void ForceReady()
		{
			ErrorLog.Log(ErrorLogType.Debug, String.Format("Trigger({0}) ready!", Id));
			readyEvent.Set();
			IsReady = true;
		}

		private void ForceSignal()
		{
			ErrorLog.Log(ErrorLogType.Debug, String.Format("Trigger({0}) signalling!", Id));
			signalEvent.Set();
			IsFired = true;
		}

		protected void WorkComplete(ISignal signal)
		{
			lock (workInProgressLock)
			{
				// The Contains check rejects a signal that was already removed. Only the removal
				// that empties the list sets ready.
				if (workInProgress.Contains(signal))
				{
					workInProgress.Remove(signal);

					if (workInProgress.Count == 0)
					{
						ForceReady();
					}
				}
				else
				{
					ErrorLog.Log(ErrorLogType.Warning, "Trigger.WorkComplete",
								  String.Format("Attempted to remove Signal({0}) from a Trigger that wasn't added or was already removed.", signal.Id));
				}
			}
		}

		public bool WaitForSignal(TimeSpan? timeout = null)
		{
			ErrorLog.Log(ErrorLogType.Debug, String.Format("Trigger({0}).WaitForSignal with {1} signals outstanding!", Id, workInProgress.Count));

			// Once fired, callers return at once without touching the event.
			if (IsFired)
			{
				return true;
			}

			// A null timeout means waiting up to 60 seconds.
			var waitingFor = timeout ?? TimeSpan.FromSeconds(60);
			var result = signalEvent.WaitOne(waitingFor);

			if (!result)
			{
				ErrorLog.Log(ErrorLogType.Warning, String.Format("WARNING: WaitForSignal timed out after {0}ms.", waitingFor.TotalMilliseconds));
			}

			return result;
		}

		private object workInProgressLock = new object();
		private readonly List<ISignal> workInProgress = new List<ISignal>();
		public uint Id { get; private set; }
		public bool IsFired { get; private set; }
		public bool IsReady { get; private set; }

		private class Signal : ISignal
		{
			readonly Trigger trigger;
			public uint Id { get; private set; }

			private readonly object objLock = new object();

			public Signal(Trigger trigger, uint id)
			{
				this.trigger = trigger;
				Id = id;

				ErrorLog.Log(ErrorLogType.Debug, String.Format("Creating Signal({0}) for Trigger({1})", Id, trigger.Id));
			}

			public bool IsComplete { get; private set; }

			public void WorkComplete()
			{
				lock (objLock)
				{
					// Checked and set under objLock, so repeated calls report to the trigger only
					// once.
					if (!IsComplete)
					{
						IsComplete = true;
						ErrorLog.Log(ErrorLogType.Debug, String.Format("Signal({0}) work complete for Trigger({1})", Id, trigger.Id));
						trigger.WorkComplete(this);
					}
				}
			}

			public bool WaitForSignal(TimeSpan? timeout = null)
			{
				// A waiting worker counts its own work as done first; otherwise the trigger could
				// never become ready while that worker blocks.
				WorkComplete();
				ErrorLog.Log(ErrorLogType.Debug, String.Format("Signal({0}) waiting for Trigger({1})", Id, trigger.Id));
				var result = trigger.WaitForSignal(timeout);
				ErrorLog.Log(ErrorLogType.Debug, String.Format("Signal({0}) wait complete for Trigger({1}). Result = {2}", Id, trigger.Id, result));
				return result;
			}
		}
	}
}
