/*
 * Runs a background loop that calls OnStartup once, then OnWork every Interval milliseconds or
 * sooner after Wake, and then OnShutdown once Stop cancels the loop. Start creates a worker only
 * when none is active, so further Start calls return false until Stop clears it. Dispose just
 * calls Stop.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.ComponentModel;

namespace NormeVex {
	public class MonitorThread : IDisposable {

		private BackgroundWorker bgWorker;
		private CancellationTokenSource cancelSource;
		private AutoResetEvent wakeEvent = new AutoResetEvent(false);

		public MonitorThread() {
			Interval = 5000;
		}

		#region Event Handlers

		private void BgWorker_DoWork(object sender, DoWorkEventArgs e, CancellationTokenSource source) {
			CancellationToken token = source.Token;
			Invoke(OnStartup, e.Argument);
			// WaitAny returns 0 when the token is cancelled, which ends the loop. A wake signal or
			// a timeout returns another value and runs OnWork. A negative Interval is clamped to
			// zero, so the loop then polls without pausing.
			while(WaitHandle.WaitAny(new WaitHandle[] { token.WaitHandle, wakeEvent }, Math.Max(Interval, 0)) != 0) {
				try {
					// Exceptions from OnWork are logged rather than rethrown, and cancellation is
					// ignored, so one failed pass doesn't end the loop.
					Invoke(OnWork, e.Argument);
				}
				catch(TaskCanceledException) {
					// NA
				}
				catch(Exception ex) {
					MineRia.ErrorLog.Log("MonitorThread.OnWork", ex);
				}
			}
			// The loop ends only once Stop has cancelled this source, so nothing uses it any more.
			source.Dispose();
			Invoke(OnShutdown, e.Argument);

		}

		#endregion

		#region Properties

		public int Interval { get; set; }

		public Action<MonitorThread, object> OnStartup { get; set; }
		public Action<MonitorThread, object> OnWork { get; set; }
		public Action<MonitorThread, object> OnShutdown { get; set; }

		#endregion

		#region Methods

		private void Invoke(Action<MonitorThread, object> a, object context) {
			if(a != null) {
				a.Invoke(this, context);
			}
		}

		public bool Start(object context) {
			if(cancelSource == null) {
				cancelSource = new CancellationTokenSource();
				// The worker is handed its own source, so a Stop or Start before it runs can't
				// change which source it waits on.
				CancellationTokenSource source = cancelSource;

				bgWorker = new BackgroundWorker();
				bgWorker.DoWork += (sender, e) => BgWorker_DoWork(sender, e, source);
				bgWorker.RunWorkerAsync(context);

				return true;
			}

			return false;
		}

		public void Stop() {
			if(cancelSource != null) {
				cancelSource.Cancel();
			}
			cancelSource = null;
			bgWorker = null;

		}

		public void Wake() {
			wakeEvent.Set();
		}

		public void Dispose() {
			this.Stop();
		}

		#endregion
	}
}
