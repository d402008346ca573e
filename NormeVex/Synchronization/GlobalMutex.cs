using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace NormeVex.Synchronization
{
	/// <summary>
	/// A GlobalMutex ceremony class.
	/// 
	/// The global mutex is useful for making sure that only
	/// one instance of an executable is running.
	/// </summary>
	public class GlobalMutex : IDisposable
	{
		private readonly Mutex mutex;
		private readonly bool hasHandle;

		public static String GetAppGuid()
		{
			// Throws if the executing assembly has no GuidAttribute.
			return ((GuidAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0))
				.Value.ToString();
		}

		public GlobalMutex(String guid, Int32 timeoutInMilliseconds = 5000)
		{
			Timeout = timeoutInMilliseconds;

			// form unique mutex id string
			var mutexId = String.Format("Global\\{{{0}}}", guid);

			// create mutex
			mutex = new Mutex(false, mutexId);

			// define access control
			var allowEveryoneRule = new MutexAccessRule(
				new SecurityIdentifier(WellKnownSidType.WorldSid, null),
				MutexRights.FullControl,
				AccessControlType.Allow);

			// set access control
			var securitySettings = new MutexSecurity();
			// Every user gets full access, so instances running under different accounts can open
			// the same mutex.
			securitySettings.AddAccessRule(allowEveryoneRule);
			mutex.SetAccessControl(securitySettings);
			
			// wait for exclusive ownership
			try
			{
				// Throws TimeoutException when another instance holds the lock for the whole
				// timeout.
				hasHandle = mutex.WaitOne(Timeout, false);
				if (hasHandle == false)
				{
					mutex.Dispose();
					throw new TimeoutException("Timeout waiting for exclusive access");
				}
			}
			catch (AbandonedMutexException)
			{
				hasHandle = true;
			}
		}

		public void Dispose()
		{
			// release the mutex
			if (hasHandle)
				mutex.ReleaseMutex();
			mutex.Dispose();
		}

		public Int32 Timeout { get; private set; }
	}
}
