using System;
using System.IO;
using System.Linq;
using System.Threading;
using MineRia;
using Xunit;

namespace SuperTicker.Tests.MineRia
{
    [Collection("ErrorLog")]
    public class ErrorLogMailTests
    {
        const string Mails = "/tmp/st-mail/new";

        // The texts of the mails in the maildir with this subject, once one holds the marker.
        static string[] MailsOnceArrived(string subject, string marker)
        {
            // Polls every 100 ms for up to 300 tries, about 30 seconds, because a mail arrives
            // some time after Log returns; it returns all mails with the subject once any one of
            // them holds the marker.
            for (var i = 0; i < 300; i++, Thread.Sleep(100))
            {
                var mails = Directory.GetFiles(Mails).Select(File.ReadAllText).Where(m => m.Contains(subject)).ToArray();
                if (mails.Any(m => m.Contains(marker)))
                    return mails;
            }
            throw new TimeoutException("no mail with " + marker);
        }

        [Fact]
        public void MessagesInsideTheEmailFilterAreMailedUntilENoneSwitchesMailingOff()
        {
            var subject = "ErrorLog test " + Guid.NewGuid();
            var outside = "outside " + Guid.NewGuid();
            var inside = "inside " + Guid.NewGuid();
            var off = "off " + Guid.NewGuid();
            var again = "again " + Guid.NewGuid();
            // Debug passes the log filter but not the mail filter, which holds eError alone, so
            // the debug message is logged but must not be mailed.
            ErrorLog.SetLogFilter(ErrorLogType.eError | ErrorLogType.eDebug);
            ErrorLog.SetEmailCredentials("ticker", "secret");
            ErrorLog.SetEmailOptions(ErrorLogType.eError, "127.0.0.1", "ticker@example.com", "ops@example.com", subject);
            try
            {
                ErrorLog.Log(ErrorLogType.eDebug, outside);
                ErrorLog.Log(ErrorLogType.eError, inside);
                // Single shows that the error went out once and that the debug message got no mail
                // of its own.
                var mail = MailsOnceArrived(subject, inside).Single();
                Assert.Contains("Subject: " + subject, mail);
                Assert.Contains("From: ticker@example.com", mail);
                Assert.Contains("To: ops@example.com", mail);
                Assert.DoesNotContain(outside, mail);

                // eNone switches mailing off, so the off message must never be mailed; after
                // mailing is back on, waiting for the again mail gives a stray off mail time to
                // show up before the check.
                ErrorLog.SetEmailOptions(ErrorLogType.eNone, "127.0.0.1", "ticker@example.com", "ops@example.com", subject);
                ErrorLog.Log(ErrorLogType.eError, off);
                ErrorLog.SetEmailOptions(ErrorLogType.eError, "127.0.0.1", "ticker@example.com", "ops@example.com", subject);
                ErrorLog.Log(ErrorLogType.eError, again);
                Assert.DoesNotContain(MailsOnceArrived(subject, again), m => m.Contains(off));
            }
            finally
            {
                ErrorLog.SetEmailOptions(ErrorLogType.eNone, "", "", "", "");
                ErrorLog.SetEmailCredentials("", "");
                foreach (var file in Directory.GetFiles(Mails).Where(f => File.ReadAllText(f).Contains(subject)))
                    File.Delete(file);
            }
        }
    }
}
