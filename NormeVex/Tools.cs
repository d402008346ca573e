/*
 * Static helpers for swapping values, reading exception and assembly details and parsing integers.
 * Others find, start and kill processes and Windows services by name, and find the newest file in
 * a folder. The service methods catch every exception and report failure through their return
 * value. The process lookups and StartProcess let exceptions from the Process class reach the
 * caller, while the kill loops ignore failures on single processes.
 */
using MineRia;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

namespace NormeVex
{
    public static class Tools
    {
        public static void Swap<T>(ref T first, ref T second)
        {
            T temp = first;
            first = second;
            second = temp;
        }

        public static string GetInnerExceptionMessage(Exception ex, bool recursive = true)
        {
            // Example: A wrapping B wrapping C gives C's message when recursive and B's when not;
            // an exception with no inner one gives its own message, and a null exception throws.
            if (ex.InnerException == null)
                return ex.Message;
            if (recursive)
                return GetInnerExceptionMessage(ex.InnerException, recursive);
            return ex.InnerException.Message;
        }

        public static string GetTitleAttribute(Assembly assembly)
        {
            // Get all Title attributes on this assembly
            object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
            // If there aren't any Title attributes, return null
            if (attributes.Length == 0)
                return null;
            // If there is a Title attribute, return its value
            return (attributes[0] as AssemblyTitleAttribute).Title;
        }

        public static int ParseIntOrZero(string text)
        {
            int result;
            // Null, non-numeric and out-of-range text all give 0, so a result of 0 does not tell
            // "0" apart from a failure.
            if (Int32.TryParse(text, out result))
                return result;
            return 0;
        }

        public static bool IsProcessRunning(string processName)
        {
            // GetProcessesByName wants the bare name, so path and extension are dropped:
            // "C:\Tools\app.exe" becomes "app". A name containing a dot loses its last part too,
            // so "a.b" is searched as "a".
            processName = Path.GetFileNameWithoutExtension(processName);
            return Process.GetProcessesByName(processName).Length > 0;
        }

        public static bool StartProcess(string filename, string arguments = null)
        {
            // Process.Start returns null when no new process was started, for example when an
            // existing one was reused, which gives false here.
            return Process.Start(filename, arguments) != null;
        }

        public static bool StartService(string name)
        {
            try
            {
                if (string.IsNullOrEmpty(name))
                {
                    return false;
                }

                // True only when Start was issued for a service that was not Running; it does not
                // wait for the service to come up. An already running service, an empty name or
                // any failure gives false.
                using (ServiceController serviceController = new ServiceController(name))
                    if (serviceController != null && serviceController.Status != ServiceControllerStatus.Running)
                    {
                        serviceController.Start();
                        return true;
                    }
            }
            catch (System.Exception)
            {

            }
            return false;
        }

        public static bool IsServiceRunning(string name)
        {
            try
            {
                if (string.IsNullOrEmpty(name))
                {
                    return false;
                }

                using (var serviceController = new ServiceController(name))
                    return ((serviceController != null)
                            && (serviceController.Status == ServiceControllerStatus.Running));
            }
            catch (System.Exception)
            {

            }
            return false;
        }

        public static void StopService(string name)
        {
            try
            {
                if (string.IsNullOrEmpty(name))
                {
                    return;
                }

                using (ServiceController serviceController = new ServiceController(name))
                    if (serviceController != null)
                    {
                        // Stop is requested only when the service accepts it, and the call returns
                        // without waiting for the service to stop.
                        if (serviceController.CanStop)
                        {
                            serviceController.Stop();
                        }
                    }
            }
            catch (System.Exception)
            {

            }
        }

        public static Process FindProcess(string processName)
        {
            processName = Path.GetFileNameWithoutExtension(processName);
            // Gives null when nothing matches, and with several matches the first one
            // GetProcessesByName returns.
            return Process.GetProcessesByName(processName).FirstOrDefault();
        }

        public static void KillProcess(string processName)
        {
            processName = Path.GetFileNameWithoutExtension(processName);
            Process[] processes = Process.GetProcessesByName(processName);
            foreach (var proc in processes)
            {
                // The try sits inside the loop, so a process that cannot be killed, or has already
                // exited, does not stop the rest.
                try
                {
                    proc.Kill();
                }
                catch (System.Exception)
                {

                }
            }
        }

        public static void KillOtherInstances()
        {
            Process currentProcess = Process.GetCurrentProcess();
            var processName = currentProcess.ProcessName;
            // Matches by the current process's name and skips only its Id, so every other process
            // sharing that name is killed too.
            Process[] processes = Process.GetProcessesByName(processName);
            foreach (var proc in processes)
            {
                // don't stop the caller
                if (proc.Id != currentProcess.Id)
                {
                    try
                    {
                        proc.Kill();
                    }
                    catch (System.Exception)
                    {

                    }
                }
            }
        }

        public static FileInfo GetLatestFile(string folder, string searchPattern = null)
        {
            var dir = new DirectoryInfo(folder);

            if (dir.Exists)
            {
                FileInfo result = null;

                if (string.IsNullOrEmpty(searchPattern))
                {
                    // Newest by LastWriteTime, and ties keep GetFiles order since
                    // OrderByDescending is stable. A missing or empty folder, or no match for the
                    // pattern, gives null.
                    result = dir.GetFiles().OrderByDescending(x => x.LastWriteTime).FirstOrDefault();
                }
                else
                {
                    result = dir.GetFiles(searchPattern).OrderByDescending(x => x.LastWriteTime).FirstOrDefault();
                }

                if (result != null && result.Exists)
                {
                    return result;
                }
            }

            return null;
        }
    }
}
