using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using MineRia;

namespace MineRia
{
    /// <summary>	
    /// This class is static and can be used to log messages to a file.
    /// The Class exposes a static method called Log() for the product's components to use
    ///   for logging information about their functional status.
    /// Each instance is added to the static message list.
    /// </summary>
    public class ErrorLog
    {
        /// <summary>
        /// Static constructor.
        /// </summary>
        static ErrorLog()
        {
            // The static constructor sets the log folder to a "logs" subfolder of
            // Utilities.BaseCommonAppPath(); because of the trailing backslash, callers that
            // concatenate a file name straight onto LogFolder depend on it ending with a
            // separator.
            m_msgsList = new ArrayList();
            LogFolder = Utilities.BaseCommonAppPath() + "\\logs\\";
        }

        //Summary:
        // Indicates whether to include the process ID in the log file name.
        static public bool LogFileUsePID
        {
            get { return m_bLogFileUsePID; }
            set { m_bLogFileUsePID = value; }
        }
        static bool m_bLogFileUsePID = true;

        //Summary:
        // Indicates whether to include millisconds the  log file timestamp.
        static public bool LogTimeShowMilliseconds
        {
            // Milliseconds are on exactly when the format string is the millisecond pattern; the
            // two formats below are the only ones the setter writes.
            get { return m_strLogTimeFmt.Equals("H:mm:ss.fff"); }
            set { m_strLogTimeFmt = value ? "H:mm:ss.fff" : "H:mm:ss"; }
        }
        static string m_strLogTimeFmt = "H:mm:ss";

        //Summary:
        // Get the currentlog file name.
        static public string CurrentLogFileName
        {
            get { return makeLogFileName(); }
        }

        // Summary:
        //	This function makes the name of the current log file.
        //
        static private string makeLogFileName()
        {
            // The process ID is cached in m_strProcID, which starts as an empty string, so the
            // null check lets the ID be filled in.
            if (m_bLogFileUsePID)
            {
                Process proc = Process.GetCurrentProcess();
                if (m_strProcID != null)
                {
                    try
                    {
                        // A failure here leaves the previous value in place, so the name falls
                        // back to the date alone or the last ID.
                        m_strProcID = proc.Id.ToString();
                    }
                    catch { ; }
                }
            }
            else
                m_strProcID = "";

            // Example name: 03-07-2024_4120.log for process 4120, or 03-07-2024.log without the
            // PID; the date part changes at midnight and starts a new file.
            String logname = System.DateTime.Today.ToString("MM-dd-yyyy");
            if (m_strProcID.Length > 0)
                logname += '_' + m_strProcID;
            logname += ".log";
            return logname;
        }

        //
        // Summary:
        //  This function creates a file to log messages to.
        //
        static private void createLogFile()
        {
            try
            {
                String logFolder = LogFolder;
                if (Directory.Exists(logFolder) == false)
                    Directory.CreateDirectory(logFolder);

                // The name is rebuilt on every call, so after midnight, or when the PID setting
                // changes, the next Log call switches to another file.
                String logname = makeLogFileName();

                if (m_writer == null)
                {
                    // Append mode keeps the entries already in the file when the process restarts
                    // on the same day.
                    m_writer = new StreamWriter(Path.Combine(logFolder, logname), true);
                    m_logFile = logname;
                }
                else if (String.Compare(m_logFile, logname, true) != 0)
                {
                    // The old writer is flushed and closed before the new one opens, so the
                    // previous day's file gets its last entries and its handle is released.
                    m_writer.Flush();
                    m_writer.Close();
                    // Dropped before the new file opens, so a file that cannot be opened now is
                    // opened on the next call instead of writing to the closed writer.
                    m_writer = null;
                    m_writer = new StreamWriter(Path.Combine(logFolder, logname), true);
                    m_logFile = logname;
                }
            }
            catch (Exception)
            {
            }
        }

        //
        // Summary:
        //	This function deletes log files older than the date param.
        //
        static public void FlushOldLogs(DateTime cutoff)
        {
            try
            {
                string logFolder = LogFolder;
                if (Directory.Exists(logFolder) == false)
                    return;
                DirectoryInfo di = new DirectoryInfo(logFolder);
                FileInfo[] rgFiles = di.GetFiles("*.log");
                foreach (FileInfo fi in rgFiles)
                {
                    // Only files last written before cutoff are deleted.
                    if (fi.LastWriteTime < cutoff)
                    {
                        // A file that cannot be deleted, such as the open current log, is skipped
                        // and the loop goes on.
                        try { fi.Delete(); }
                        catch { }
                    }
                }
            }
            catch (Exception e)
            {
                if (m_writer != null)
                {
                    m_writer.WriteLine("Error: Exception caught in ErrorLog.FlushOldLogs - " + e.Message);
                    m_writer.Flush();
                }
            }
        }

        // Summary:
        // This function clear the current log file
        // Note: this function will overwrite the current log file with blank.
        public static void ClearCurrentLog()
        {
            // The writer is replaced under the lock that Log writes under.
            lock (m_msgsList.SyncRoot)
            {
                try
                {
                    string logFolder = LogFolder;
                    if (Directory.Exists(logFolder) == false)
                        Directory.CreateDirectory(logFolder);

                    string logname = makeLogFileName();

                    if (m_writer == null)
                    {
                        // append is false here, so the current day's file is truncated to empty rather
                        // than appended to.
                        m_writer = new StreamWriter(Path.Combine(logFolder, logname), false);
                        m_logFile = logname;
                    }
                    else
                    {
                        // The open writer is always replaced, even when it points at the same file, so
                        // that the file can be reopened for truncation.
                        m_writer.Flush();
                        m_writer.Close();
                        m_writer = null;
                        m_writer = new StreamWriter(Path.Combine(logFolder, logname), false);
                        m_logFile = logname;
                    }
                }
                catch (Exception e)
                {
                    if (m_writer != null)
                    {
                        m_writer.WriteLine("Error: Exception caught in ErrorLog.ClearCurrentLog - " + e.Message);
                        m_writer.Flush();
                    }
                }
            }
        }

        //
        // Summary:
        //      This function shows the current log file.
        //
        static public void ShowCurrentLog()
        {
            try
            {
                // This path is built by string concatenation, not Path.Combine, so it relies on
                // LogFolder ending with a separator.
                String logname = LogFolder + makeLogFileName();
                if (System.IO.File.Exists(logname))
                    Process.Start("notepad.exe", logname);
                else
                    MessageBox.Show("Log file '" + logname + "' doesn't exist");
            }
            catch (Exception e)
            {
                if (m_writer != null)
                {
                    m_writer.WriteLine("Error: Exception caught in ErrorLog.ShowCurrentLog - " + e.Message);
                    m_writer.Flush();
                }
            }
        }

        //
        // Summary:
        //      This function shows the current log file in the system default program.
        //
        static public void ShowCurrentLogInDefaultEditor()
        {
            try
            {
                String logname = LogFolder + makeLogFileName();
                if (System.IO.File.Exists(logname))
                    Process.Start(logname);
                else
                    MessageBox.Show("Log file '" + logname + "' doesn't exist");
            }
            catch (Exception e)
            {
                if (m_writer != null)
                {
                    m_writer.WriteLine("Error: Exception caught in ErrorLog.ShowCurrentLog - " + e.Message);
                    m_writer.Flush();
                }
            }
        }

        /// Summary:
        /// The folder for log files.
        /// Default is the common application path with a 'logs' folder appended.
        public static string LogFolder { get; set; }

        //
        // Summary:
        //      This function will be called when email msg has sent or canceled
        //
        public static void SendCompletedCallback(Object sender, AsyncCompletedEventArgs e)
        {
            bool bNoMoreMail = false;
            while (!bNoMoreMail)
            {
                // This callback empties the m_smtpList queue for the SendAsync path; it ends once
                // it has started one send or finds the queue empty.
                MailMessage msg = null; ;
                // Get next msg to email
                lock (m_smtpList.SyncRoot)
                {
                    if (m_smtpList.Count < 1)        // No pending msgs to send via email.
                    {
                        // m_bSmtpBusy is cleared under the queue lock, so a sender that sees it
                        // true has already added its message where this loop will find it.
                        m_bSmtpBusy = false;
                        break;
                    }
                    msg = (MailMessage)m_smtpList[0];
                    m_smtpList.RemoveAt(0);
                }

                // Email the msg we removed from the queue.	
                if (msg != null)
                {
                    string strToken = "";
                    try
                    {
                        m_smtp.SendAsync(msg, strToken);
                        // Only one asynchronous send runs at a time; its completion calls this
                        // method again and the next message is taken then.
                        bNoMoreMail = true;		// We started the last email. We will get called again when it is done.
                    }
                    catch (SmtpFailedRecipientsException ex)
                    {
                        string strMsg = "SMTP Error: Unable to email log message - " + ex.Message;
                        // The counter wraps from 1000 back to 1, so this error line is written
                        // once on the first failure and again after every 1000 more.
                        m_nEmailErrCount++;			// Account for the possibility of continuous errors by trunc at 1000

                        if (m_nEmailErrCount > 1000) m_nEmailErrCount = 1;
                        if (m_nEmailErrCount == 1 && m_writer != null)
                        {
                            strMsg = DateTime.Today.ToShortDateString() + ' ' + DateTime.Now.ToString("H:mm:ss") + ' ' + strMsg;
                            m_writer.WriteLine(strMsg);
                            m_writer.Flush();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (m_writer != null)
                        {
                            m_writer.WriteLine("Error: Exception caught in ErrorLog.Log - " + ex.Message);
                            m_writer.Flush();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Call this to turn on the system that allows logs to be sent via email.
        /// </summary>
        /// <param name="eFilter">the level(s) of errors that will be emailed.</param>
        /// <param name="strSMTPServer">the smtp server name to use to send email.</param>
        /// <param name="strMailFrom">who the message will be from.</param>
        /// <param name="strMailTo">who the mail will be to. Use cc etc in the string as in normal mail addresses.</param>
        /// <param name="strMailSubject">a subject for the emails.</param>
        static public void SetEmailOptions(ErrorLogType eFilter, string strSMTPServer, string strMailFrom, string strMailTo, string strMailSubject)
        {
            try
            {
                // The settings are stored before the worker is created, so any message queued
                // after this point uses the new addresses and server.
                m_eEmailFilter = eFilter;
                m_strMailFrom = strMailFrom;
                m_strMailTo = strMailTo;
                m_strMailSubject = strMailSubject;
                m_nEmailErrCount = 0;

                if (m_strSMTPServer != strSMTPServer)
                {
                    m_strSMTPServer = strSMTPServer;
                }

                // eNone switches e-mail off: the worker is cancelled and dropped, and
                // sendEmailWithBackgroundWorker then queues nothing.
                if (eFilter == ErrorLogType.eNone)
                {
                    if (m_bkwrMail != null)
                    {
                        m_bkwrMail.CancelAsync();
                        m_bkwrMail = null;
                    }
                }
                else
                {
                    // A new worker is created on every call that does not switch e-mail off, so
                    // calling this again does not reuse the old one.
                    m_bkwrMail = new BackgroundWorker();
                    m_bkwrMail.WorkerSupportsCancellation = true;
                    m_bkwrMail.RunWorkerCompleted += bkwkr_RunWorkerCompleted;
                    m_bkwrMail.DoWork += bkwkr_DoWork;
                }
 
            }
            catch (Exception e)
            {
                m_eEmailFilter = ErrorLogType.eNone;
                // The filter is turned off before this call, so the warning is not e-mailed itself
                // and does not loop back into e-mailing.
                Log(ErrorLogType.eWarning, "Unable to email log messages using " + strSMTPServer + ". Reason: " + e.Message);
            }
        }

        /// <summary>
        /// The system identifies itself with the smtp server using a username and
        ///		password.
        ///	If you use the same settings on each each is generally used to send mail,
        ///		you should do this once after you login the user into the system.
        /// Setting to an empty string blanks out the cedentials.
        /// </summary>
        /// <param name="strUserID">the id to use</param>
        /// <param name="strPassword">the password to use</param>
        static public void SetEmailCredentials(string strUserID, string strPassword)
        {
            try
            {
                // A blank or whitespace user ID removes the credentials; a null ID throws and ends
                // at the warning below.
                if (strUserID.Trim().Length < 1)
                    m_smtpCredentials = null;
                else
                {
                    m_smtpCredentials = new NetworkCredential(strUserID, strPassword);
                }

                // Only the SendAsync client is updated here; the background worker reads
                // m_smtpCredentials each time it builds a new SmtpClient.
                if (m_smtp != null) m_smtp.Credentials = m_smtpCredentials;		// Set it for us too

            }
            catch (Exception e)
            {
                Log(ErrorLogType.eWarning, "Unable to set Email Credentials. Reason: " + e.Message);
            }

        }

        /// <summary>
        /// Sets the level(s) of messages to log.
        /// </summary>
        /// <param name="nType">The log message type.
        ///		Use bitwise OR(|) to combine log options.</param>
        static public void SetLogOptions(uint nType)
        {
            // The value is cast straight to ErrorLogType flags, so any bit pattern passes,
            // including bits that match no named level.
            m_eFilter = (ErrorLogType)nType;
        }

        /// <summary>
        /// Sets the level(s) of messages to log.
        /// </summary>
        /// <param name="eFilter">Use bitwise OR(|) to specify</param>
        static public void SetLogFilter(ErrorLogType eFilter)
        {
            m_eFilter = eFilter;
        }

        /// Logs an info message.
        static public void Log(string strMsg)
        {
            Log(ErrorLogType.eInfo, strMsg, true);
        }

        static public void LogError(string strMsg)
        {
            Log(ErrorLogType.eError, strMsg, true);
        }
        static public void LogWarning(string strMsg)
        {
            Log(ErrorLogType.eWarning, strMsg, true);
        }

        static public void LogDebug(string strMsg)
        {
            Log(ErrorLogType.eDebug, strMsg, true);
        }

        //
        // summary: 
        // This function logs a message to the log file and optionally emails.
        static public void Log(ErrorLogType eType, string strMsg)
        {
            Log(eType, strMsg, true);
        }

        //
        // summary: 
        // This function passes in a function where this function was being called
        // and logs a message.
        static public void Log(ErrorLogType eType, string strFunction, string strMsg)
        {
            Log(eType, string.Format("In {0}: {1}", strFunction, strMsg), true);
        }

        //
        // summary: 
        // This function logs a message to the log file and optionally emails.
        static public void Log(string strFunction,Exception ex)        
        {
            // One line is logged per exception in the InnerException chain, and each level is
            // indented with one more tab; a null ex logs nothing.
            Exception exception = ex;
            string tabs = string.Empty;
            while (exception != null)
            {
                if (string.IsNullOrEmpty(strFunction))
                    Log(ErrorLogType.eException, tabs + exception.Message);
                else
                    Log(ErrorLogType.eException, strFunction, tabs + exception.Message);
                exception = exception.InnerException;
                tabs += "\t";
            }
        }

        /// <summary>
        /// Logs a message to the log file and optionally emails.
        /// </summary>
        /// <param name="eType"> the type of message</param>
        /// <param name="strMsg"> the message to log.</param>
        /// <param name="bShowInUI"> Do you want to show the message in UI</param>
        static public void Log(ErrorLogType eType, string strMsg, bool bShowInUI)
        {
            lock (m_msgsList.SyncRoot)
            {
                // Messages whose type has no bit in m_eFilter are dropped before the file, the
                // listeners and e-mail; the e-mail filter is checked only after this test passes.
                if ((eType & m_eFilter) != 0)
                {
                    try
                    {
                        String sEntry = formLogMessage(eType, strMsg);
						// Listeners are told before the file write, so they receive the message
						// even if writing the file fails afterwards.
						RaiseMessageLogged(eType, strMsg);

                        if (Debugger.IsAttached)
                            Trace.WriteLine(sEntry);

                        // createLogFile switches to a new file when the day or the PID setting
                        // changes, so it has to run before each write.
                        createLogFile(); // this function needs to be called before writing to the log file
                        if (m_writer != null)
                        {
                            m_writer.WriteLine(sEntry);
                            m_writer.Flush();
                        }

                        if (bShowInUI)
                        {
                            // Once more than 1000 entries wait for GetNextMessage, the oldest 200
                            // are dropped, which keeps the list near 800 to 1001 entries.
                            if (m_msgsList.Count > 1000)
                                m_msgsList.RemoveRange(0, 200);			// Don't let the list get too large.
                            m_msgsList.Add(sEntry);
                        }
                    }
                    catch (Exception e)
                    {
                        try
                        {
                            if (m_writer != null)
                            {
                                m_writer.WriteLine("Error: Exception caught in ErrorLog.Log - " + e.Message);
                                m_writer.Flush();
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(ex.Message);
                        }
                    }

                    // Log via email too if turned on.
                    if (((eType & m_eEmailFilter) != 0))
                    {
                        try
                        {
                            // The entry is formatted again for the mail, so its timestamp may
                            // differ slightly from the one written to the file.
                            String sEntry = formLogMessage(eType, strMsg);
                            // MailMessage throws on empty or malformed addresses; the catch below
                            // then writes one error line to the file instead.
                            MailMessage msg = new MailMessage(m_strMailFrom, m_strMailTo);
                            msg.Subject = m_strMailSubject;
                            msg.Body = sEntry;
                            sendEmailWithBackgroundWorker(msg);
                        }
                        catch (Exception e)
                        {
                            try
                            {
                                if (m_writer != null)
                                {
                                    m_writer.WriteLine("Error: Exception caught in ErrorLog.Log - " + e.Message);
                                    m_writer.Flush();
                                }
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(ex.Message);
                            }
                        }
                    }
                }
            }
        }

        // Summary:
        //	This function takes no parameters and returns the next log message,
        //	if any. Returns an empty string if no new messages.
        //	Each message is only returned once.
        static public string GetNextMessage()
        {
            string sLogMessage = "";
            // It takes the same lock that Log holds, so reading never interleaves with adding or
            // trimming the list.
            lock (m_msgsList.SyncRoot)
            {
                if (m_msgsList.Count > 0)
                {
                    sLogMessage = (string)m_msgsList[0];
                    m_msgsList.RemoveAt(0);
                }
            }
            return sLogMessage;

        }

        public static void SetLogThreadInfo(bool bLogThreadInfo)
        {
            m_bLogThreadInfo = bLogThreadInfo;
        }

        // Summary:
        //	This function determines if 2 msgs msg1 and msg2 have the same receipients or not.
        static private bool msgHasSameReceipients(MailMessage msg1, MailMessage msg2)
        {

            // The lists are compared in order, so the same recipients listed in a different order
            // count as different.
            if (msg1.To.Count == msg2.To.Count)
            {
                for (int i = 0; i < msg1.To.Count; i++)
                {
                    if (msg1.To[i].Address != msg2.To[i].Address) return false;
                }
            }
            else
                return false;
            if (msg1.CC.Count == msg2.CC.Count)
            {
                if (msg1.CC.Count > 0)
                {
                    for (int i = 0; i < msg1.CC.Count; i++)
                    {
                        if (msg1.CC[i].Address != msg2.CC[i].Address) return false;
                    }
                }
            }
            else
                return false;
            return true;

        }

        // Summary:
        //	This function sends emails using a backgroundworker thread.
        static private void bkwkr_DoWork(object sender, DoWorkEventArgs e)
        {
            bool bNoMoreMail = false;
            while (!bNoMoreMail)
            {
                MailMessage msg = null;

                // Summary:
                //	This following section combines log messages to send in one single email #9.30
                lock (m_smtpList.SyncRoot)
                {
                    // Consecutive queued messages to the same To and CC recipients are merged into
                    // one mail body separated by newlines, and merging stops at the first message
                    // with different recipients.
                    while (m_smtpList.Count > 0)
                    {
                        MailMessage msgItemAtList = (MailMessage)m_smtpList[0];

                        // Summary:
                        //  If first email just store the email and continue to check
                        if (msg == null)
                        {
                            msg = msgItemAtList;
                            m_smtpList.RemoveAt(0);
                            continue;
                        }

                        // Summary:
                        // check if it is same recipient for next email
                        if (!msgHasSameReceipients(msg, msgItemAtList)) break;

                        // Summary:
                        //  It is the same email recipient, so add the msg at the end of previsous message body.
                        msg.Body = msg.Body + "\n" + msgItemAtList.Body;
                        // The merged message is removed only after its body has been appended, so
                        // nothing leaves the queue without being included.
                        m_smtpList.RemoveAt(0);
                    }
                }

                // Email the msg we removed from the queue.
                bool bLogErrorFile = false;
                string strMsg = String.Empty;
                if (msg != null)
                {
                    try
                    {
                        // A new SmtpClient is built for each batch, so server and credential
                        // changes apply to the next send.
                        var smtp = new SmtpClient(m_strSMTPServer);
                        smtp.Credentials = m_smtpCredentials;
                        smtp.Send(msg);
                    }
                    catch (SmtpFailedRecipientsException ex)
                    {
                        strMsg = "SMTP Error: Unable to email log message - " + ex.Message;
                        bLogErrorFile = true;
                    }
                    catch (Exception ex)
                    {
						strMsg = "Error: Unable to email log message - " + ex.Message;
						bLogErrorFile = true;
					}

					if (bLogErrorFile)
					{
						// Unlike the SendAsync path, every failure is written here; the counter
						// only wraps from 1000 to 1.
						m_nEmailErrCount++;            // Account for the possibility of continuous errors by trunc at 1000
						if (m_nEmailErrCount > 1000) m_nEmailErrCount = 1;
						// The shared writer is opened and written under the lock that Log writes under.
						lock (m_msgsList.SyncRoot)
						{
							createLogFile();
							if (m_writer != null)
							{
								strMsg = DateTime.Today.ToShortDateString() + ' ' + DateTime.Now.ToString("H:mm:ss") + ' ' + strMsg;
								m_writer.WriteLine(strMsg);
								m_writer.Flush();
							}
						}
					}
				}
                else
                {
                    // The worker stops once it finds the queue empty; a later message starts it
                    // again through RunWorkerAsync.
                    bNoMoreMail = true;
                }
            }
        }

        // Summary:
        //  This function is completed for background worker thread
        static private void bkwkr_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A message queued after the worker found the queue empty, while it still counted as
            // busy, is sent by a new run; the worker is no longer busy here.
            var worker = m_bkwrMail;
            lock (m_smtpList.SyncRoot)
            {
                if (worker != null && m_smtpList.Count > 0 && worker.IsBusy != true) worker.RunWorkerAsync();
            }
        }

        // Summary:
        //	This an email msg to a store or append it the log file.
        static void sendEmailWithBackgroundWorker(MailMessage msg)
        {
            // for safty if for some reason backgroundworker is not created. email function will fail.
            if (m_bkwrMail != null)
            {
                lock (m_smtpList.SyncRoot)
                {
                    m_smtpList.Add(msg);

                    // activate background thread 
                    // if the activated thread is busy it will find email in the list on its next run,
                    // or bkwkr_RunWorkerCompleted starts it again
                    // if the activated thread is not busy it will start running and find the email in the list 
                    if (m_bkwrMail.IsBusy != true) m_bkwrMail.RunWorkerAsync();
                }
            }
        }
        // Summary:
        //  This function sends emails using .NET 2.0 asynchronous model. But the performance 
        //  is not good. Keeping it as reference to sendMailWithBackgroundworker function.
        static void sendEmailWithCompletion(MailMessage msg)
        {
            string strToken = "";

            try
            {

                if (m_bSmtpBusy)	// If == true then we must be busy sending something already.
                {								// We must put it in a queue then.
                    lock (m_smtpList.SyncRoot)
                    {
                        m_smtpList.Add(msg);
                        // Only the newest 50 queued messages are kept; the oldest is dropped when
                        // a 51st arrives.
                        if (m_smtpList.Count > 50) m_smtpList.RemoveAt(0);	// Don't let the queue get TOO big
                    }
                }
                else
                {
                    // The flag is set before SendAsync starts, and SendCompletedCallback clears it
                    // once the queue has drained.
                    m_bSmtpBusy = true;		// Prevents a second call for async email while we are still emailing the 1st one.
                    m_smtp.SendAsync(msg, strToken);
                }
            }
            catch (SmtpFailedRecipientsException ex)
            {
                string strMsg = "Error: Unable to email log message - " + ex.Message;
                m_nEmailErrCount++;			// Account for the possibility of continuous errors by trunc at 1000
                if (m_nEmailErrCount > 1000) m_nEmailErrCount = 1;

                if (m_nEmailErrCount == 1)
                {
                    createLogFile();
                    if (m_writer != null)
                    {
                        strMsg = DateTime.Today.ToShortDateString() + ' ' + DateTime.Now.ToString("H:mm:ss") + ' ' + strMsg;
                        m_writer.WriteLine(strMsg);
                        m_writer.Flush();
                    }
                }
            }
        }

        //
		// Summary:
		//      This function creates the text of a log message
		//
		static string formLogMessage(ErrorLogType eType, string strMsg)
        {
            string errType = string.Empty;

            // Type labels are matched only for a single flag; a combined value such as
            // eError|eWarning gets an empty label.
            if (eType == ErrorLogType.eError)
                errType = "Error: ";
            else if (eType == ErrorLogType.eWarning)
                errType = "Warning: ";
            else if (eType == ErrorLogType.ePerformance)
                errType = "Performance: ";
            else if (eType == ErrorLogType.eException)
                errType = "Exception: ";
            else if (eType == ErrorLogType.eDebug)
                errType = "Debug: ";
            else if (eType == ErrorLogType.eInfo)
                errType = "Info: ";

            // Lines are tab-separated as date, time, [thread info], type and message, for example
            // "3/7/2024\t9:05:12\tError: \tDisk full".
            if (!m_bLogThreadInfo)
                return string.Format("{0}\t{1}\t{2}\t{3}", DateTime.Today.ToShortDateString(), DateTime.Now.ToString(m_strLogTimeFmt), errType, strMsg);//#9.6-added time to error messages
            else
                return string.Format("{0}\t{1}\t{2}\t{3}\t{4}",
                    DateTime.Today.ToShortDateString(),
                    DateTime.Now.ToString(m_strLogTimeFmt),
                    string.Format("Thread Id={0}, Name={1}", Thread.CurrentThread.ManagedThreadId, Thread.CurrentThread.Name),
                    errType, strMsg);
        }

		//
		// Summary:
		// Allow listeners to log messages
		public delegate void LogEventHandler(List<LogEntry> entries);
		public static event LogEventHandler MessageLogged;

        public class LogEntry
        {
            public DateTime DateTime { get; set; }
            public ErrorLogType Type { get; set; }
            public String Message { get; set; }
        }

        // delegete will send out only to subscribed listeners
        // send out messages to listeners

        static object queueLock = new object();
        static List<LogEntry> MessageQueue = new List<LogEntry>();
        static Mutex sendMutex = new Mutex();
        /// <summary>
        /// Each entry is queued under queueLock, and a thread-pool item then hands whole batches to
        /// the handler that was subscribed when this call started.
        /// </summary>
        static void RaiseMessageLogged(ErrorLogType type, String message)
        {
            LogEventHandler handler = MessageLogged;
            if (handler != null)
            {
                lock (queueLock)
                {
                    MessageQueue.Add(new LogEntry { DateTime = DateTime.Now, Type = type, Message = message });
                }
                ThreadPool.QueueUserWorkItem((x) =>
                {
                    // TryEnter with zero wait makes sure only one work item delivers at a time;
                    // the others return at once, since the item holding the lock keeps draining
                    // until the queue is empty, and looks again once it has let go.
                    while (Monitor.TryEnter(sendMutex, 0))
                    {
                        try
                        {
                            while (true)
                            {
                                List<LogEntry> queue = null;
                                lock (queueLock)
                                {
                                    queue = MessageQueue;
                                    // The queue is swapped for a new list under the lock, so the
                                    // handler gets a list nobody adds to while it runs.
                                    MessageQueue = new List<LogEntry>();
                                }
                                if (queue == null || queue.Count == 0)
                                    break;
                                handler(queue);
                            }
                        }
                        finally
                        {
                            // Exiting in finally releases the lock even when a handler throws, so
                            // later items can still deliver.
                            Monitor.Exit(sendMutex);
                        }
                        // An entry queued while the lock was still held found it taken; it is
                        // delivered by going round again.
                        lock (queueLock)
                        {
                            if (MessageQueue.Count == 0)
                                break;
                        }
                    }
                });
            }
        }

        #region private static members
        static private ArrayList m_msgsList = new ArrayList();		// Msgs we are logging
        static private StreamWriter m_writer = null;                // The StreamWriter we will use if the user is logging to a file.
        static private string m_logFile = string.Empty;			    // The name of the currently open log file.
        static private ErrorLogType m_eFilter = ErrorLogType.eError | ErrorLogType.eWarning | ErrorLogType.eInfo | ErrorLogType.eException;
        static private SmtpClient m_smtp = null;                                            // To send emails to the specified smtp server.
        static private NetworkCredential m_smtpCredentials = null;	//#5.70 Allow setting of smtp user names and password.
		static private string m_strSMTPServer = string.Empty, m_strMailFrom = string.Empty, m_strMailTo = string.Empty, m_strMailSubject = string.Empty;
        static private int m_nEmailErrCount = 0;				// Only one error email per attempt allowed
        static private ErrorLogType m_eEmailFilter = ErrorLogType.eNone;	// Defaults to no email logging.

        // Summary:
        //	Logging to email is done on background worker thread only. 
        //	It has dramatick performance benefit. Sending email for loggin is now transparent to end user.
        static private BackgroundWorker m_bkwrMail = null;   // Thread to do the emails in the background
        static private ArrayList m_smtpList = new ArrayList();			// List of WatchedEvents pending for email
        static private bool m_bSmtpBusy = false;			// #5.70 Are we busy sending emails right now?
        static private bool m_bLogThreadInfo = false;		// #6.40 Do we add thread information to log messages?
        static private string m_strProcID = string.Empty;				// #6.50 The process ID that will form part of the log file name format. LogMmDdYyyy_PID
        #endregion
    }
}
