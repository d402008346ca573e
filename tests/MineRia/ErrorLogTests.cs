/*
 * Checks ErrorLog, a logger whose state is all static: the type filter, the day's file named by
 * date and optionally by process id, deleting old logs, clearing the current log, recovery when
 * the day's file can't be opened, batched listeners, and how exceptions are written. Each test
 * sets the filter it needs, and finally blocks restore LogFolder and LogFileUsePID. Markers built
 * from Guids pick each test's lines out of files that other tests also write to.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using MineRia;
using Xunit;

namespace SuperTicker.Tests.MineRia
{
    [Collection("ErrorLog")]
    public class ErrorLogTests
    {
        /// <summary>
        /// FileShare.ReadWrite lets the read go ahead even if ErrorLog still has the file open for
        /// writing.
        /// </summary>
        static string Read(string name)
        {
            using (var stream = new FileStream(Path.Combine(ErrorLog.LogFolder, name), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(stream).ReadToEnd();
        }

        [Fact]
        public void LogWritesFilteredMessagesToTheDaysFileAndHandsEachUIMessageOnce()
        {
            ErrorLog.SetLogFilter(ErrorLogType.eError | ErrorLogType.eInfo);
            // Drains messages queued by earlier tests; GetNextMessage returns an empty string once
            // none is left.
            while (ErrorLog.GetNextMessage() != "") { }

            var kept = "kept " + Guid.NewGuid();
            var filtered = "filtered " + Guid.NewGuid();
            // Both calls pass true, but only the error is written and queued, because eDebug is
            // outside the filter.
            ErrorLog.Log(ErrorLogType.eError, kept, true);
            ErrorLog.Log(ErrorLogType.eDebug, filtered, true);

            // The day's file name begins with today's date in MM-dd-yyyy form.
            Assert.StartsWith(DateTime.Today.ToString("MM-dd-yyyy"), ErrorLog.CurrentLogFileName);
            var text = Read(ErrorLog.CurrentLogFileName);
            Assert.Contains(kept, text);
            Assert.DoesNotContain(filtered, text);
            // The queued message is handed out once, and the call after it gives an empty string.
            Assert.Contains(kept, ErrorLog.GetNextMessage());
            Assert.Equal("", ErrorLog.GetNextMessage());
        }

        [Fact]
        public void ThePidSettingNamesTheFileAndTheNextLogSwitchesToIt()
        {
            ErrorLog.SetLogFilter(ErrorLogType.eInfo);
            var day = DateTime.Today.ToString("MM-dd-yyyy");
            // With the pid setting on, the name is the date, an underscore, the process id and
            // .log.
            var pidFile = day + "_" + Process.GetCurrentProcess().Id + ".log";
            var withPid = "pid " + Guid.NewGuid();
            var withoutPid = "no pid " + Guid.NewGuid();
            try
            {
                // Changing LogFileUsePID changes CurrentLogFileName at once, and the next Log
                // writes to the new name, so the two messages land in different files.
                ErrorLog.LogFileUsePID = true;
                Assert.Equal(pidFile, ErrorLog.CurrentLogFileName);
                ErrorLog.Log(withPid);
                ErrorLog.LogFileUsePID = false;
                Assert.Equal(day + ".log", ErrorLog.CurrentLogFileName);
                ErrorLog.Log(withoutPid);
            }
            finally { ErrorLog.LogFileUsePID = true; }
            // The setting is put back to true, as every finally block here leaves it, before the
            // files are read.
            Assert.Contains(withPid, Read(pidFile));
            Assert.DoesNotContain(withoutPid, Read(pidFile));
            Assert.Contains(withoutPid, Read(day + ".log"));
        }

        [Fact]
        public void FlushOldLogsDeletesOnlyLogFilesOlderThanTheCutoff()
        {
            var folder = ErrorLog.LogFolder;
            // A fresh temp folder keeps the real logs out of reach of FlushOldLogs; the finally
            // block deletes it and restores the old folder.
            ErrorLog.LogFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                // The cutoff is noon two days ago: the .log file six hours older is deleted, the
                // .log file six hours newer stays, and the .txt file stays although it is five
                // days older, because only .log files are removed.
                var cutoff = DateTime.Today.AddDays(-2).AddHours(12);
                var files = new Dictionary<string, DateTime> { ["older.log"] = cutoff.AddHours(-6), ["newer.log"] = cutoff.AddHours(6), ["older.txt"] = cutoff.AddDays(-5) };
                Directory.CreateDirectory(ErrorLog.LogFolder);
                foreach (var f in files)
                {
                    File.WriteAllText(Path.Combine(ErrorLog.LogFolder, f.Key), "x");
                    File.SetLastWriteTime(Path.Combine(ErrorLog.LogFolder, f.Key), f.Value);
                }
                ErrorLog.FlushOldLogs(cutoff);
                // The names are sorted because Directory.GetFiles returns them in no fixed order.
                Assert.Equal(new[] { "newer.log", "older.txt" }, Directory.GetFiles(ErrorLog.LogFolder).Select(Path.GetFileName).OrderBy(n => n));
            }
            finally
            {
                Directory.Delete(ErrorLog.LogFolder, true);
                ErrorLog.LogFolder = folder;
            }
        }

        [Fact]
        public void ClearCurrentLogEmptiesTheFileAndLoggingGoesOn()
        {
            ErrorLog.SetLogFilter(ErrorLogType.eInfo);
            var before = "before " + Guid.NewGuid();
            var after = "after " + Guid.NewGuid();
            ErrorLog.Log(before);
            // ClearCurrentLog empties the file but leaves logging working, so the next message
            // goes into the same file.
            ErrorLog.ClearCurrentLog();
            ErrorLog.Log(after);
            var text = Read(ErrorLog.CurrentLogFileName);
            Assert.DoesNotContain(before, text);
            Assert.Contains(after, text);
        }

        [Fact]
        public void ADaysFileThatCannotBeOpenedOnceIsOpenedByTheNextLog()
        {
            ErrorLog.SetLogFilter(ErrorLogType.eInfo);
            var folder = ErrorLog.LogFolder;
            ErrorLog.LogFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var day = DateTime.Today.ToString("MM-dd-yyyy") + ".log";
            var kept = "kept " + Guid.NewGuid();
            try
            {
                // Logs once under the pid name in the fresh folder before a directory is made
                // where the day's file without a pid would go.
                ErrorLog.Log("with pid");
                Directory.CreateDirectory(Path.Combine(ErrorLog.LogFolder, day)); // the day's file can't be opened
                // Switching to the name without a pid and then clearing meets a directory at that
                // path; the message named lost is logged while the directory is still there and is
                // not checked.
                ErrorLog.LogFileUsePID = false;
                ErrorLog.ClearCurrentLog();
                ErrorLog.LogFileUsePID = true;
                ErrorLog.Log("with pid again");
                ErrorLog.LogFileUsePID = false;
                ErrorLog.Log("lost");
                // Once the directory is gone, the next Log has to try the day's file again rather
                // than stay failed, and the kept message ends up in it.
                Directory.Delete(Path.Combine(ErrorLog.LogFolder, day));
                ErrorLog.Log(kept);
                Assert.Contains(kept, Read(day));
            }
            finally
            {
                ErrorLog.LogFileUsePID = true;
                Directory.Delete(ErrorLog.LogFolder, true);
                ErrorLog.LogFolder = folder;
                // Logs once after the folder is restored, so the logger's next file is back in the
                // usual folder.
                ErrorLog.Log("back in " + folder);
            }
        }

        [Fact]
        public void ListenersReceiveTheLoggedMessagesInBatches()
        {
            ErrorLog.SetLogFilter(ErrorLogType.eError | ErrorLogType.eWarning);
            var received = new List<ErrorLog.LogEntry>();
            // The list is locked in the handler and wherever it is read, because entries may come
            // on another thread.
            ErrorLog.LogEventHandler listener = entries => { lock (received) received.AddRange(entries); };
            var id = Guid.NewGuid().ToString();
            ErrorLog.MessageLogged += listener;
            try
            {
                ErrorLog.LogError("error " + id);
                ErrorLog.LogDebug("debug " + id);
                ErrorLog.LogWarning("warning " + id);
                // Polls up to 300 times at 100 ms, about 30 seconds at most, until both messages
                // inside the filter have arrived; the debug message is outside the filter and
                // never arrives.
                for (var i = 0; i < 300; i++, Thread.Sleep(100))
                    lock (received)
                        if (received.Count(e => e.Message.EndsWith(id)) >= 2)
                            break;
            }
            finally { ErrorLog.MessageLogged -= listener; }
            // Only the error and the warning arrive, each with its type, in the order they were
            // logged.
            lock (received)
                Assert.Equal(new[] { ErrorLogType.eError + " error", ErrorLogType.eWarning + " warning" },
                    received.Where(e => e.Message.EndsWith(id)).Select(e => e.Type + " " + e.Message.Replace(" " + id, "")));
        }

        [Fact]
        public void LoggingAnExceptionWritesOneIndentedLinePerInnerException()
        {
            ErrorLog.SetLogFilter(ErrorLogType.eException);
            var id = Guid.NewGuid().ToString();
            // With a context, the exception and each inner one get a line of their own with In
            // Load: in front, and each inner level adds one more tab; a null context leaves the
            // prefix out.
            ErrorLog.Log("Load", new Exception("outer " + id, new Exception("inner " + id)));
            ErrorLog.Log(null, new Exception("alone " + id));
            // Splitting at the first two tabs keeps the text after them and drops the two leading
            // fields.
            var lines = Read(ErrorLog.CurrentLogFileName).Split('\n').Where(l => l.Contains(id)).Select(l => l.Split(new[] { '\t' }, 3)[2].TrimEnd('\r'));
            Assert.Equal(new[] { "Exception: \tIn Load: outer " + id, "Exception: \tIn Load: \tinner " + id, "Exception: \talone " + id }, lines);
        }
    }
}
