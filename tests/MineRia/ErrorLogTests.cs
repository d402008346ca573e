using System;
using System.IO;
using System.Linq;
using MineRia;
using Xunit;

namespace SuperTicker.Tests.MineRia
{
    [Collection("ErrorLog")]
    public class ErrorLogTests
    {
        [Fact]
        public void LogWritesFilteredMessagesToTheDaysFileAndHandsEachUIMessageOnce()
        {
            ErrorLog.SetLogFilter(ErrorLogType.eError | ErrorLogType.eInfo);
            while (ErrorLog.GetNextMessage() != "") { }

            var kept = "kept " + Guid.NewGuid();
            var filtered = "filtered " + Guid.NewGuid();
            ErrorLog.Log(ErrorLogType.eError, kept, true);
            ErrorLog.Log(ErrorLogType.eDebug, filtered, true);

            var file = Path.Combine(ErrorLog.LogFolder, ErrorLog.CurrentLogFileName);
            Assert.StartsWith(DateTime.Today.ToString("MM-dd-yyyy"), ErrorLog.CurrentLogFileName);
            string text;
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                text = new StreamReader(stream).ReadToEnd();
            Assert.Contains(kept, text);
            Assert.DoesNotContain(filtered, text);
            Assert.Contains(kept, ErrorLog.GetNextMessage());
            Assert.Equal("", ErrorLog.GetNextMessage());
        }
    }
}
