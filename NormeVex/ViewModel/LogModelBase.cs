/*
 * Base view models that keep a log text and, in the generic form, a serializable backing store.
 * Log stamps a message with the local time and adds it to a locked list. A task queued through
 * QueueTask drains that list and hands the batch to the private Log. The private Log writes each
 * line to ErrorLog, then, inside InvokeAction, appends the batch to the history, trims old lines
 * past 4096 characters and publishes the result through LogHistory. CloseableLogModelBase adds
 * confirm and close requests through an optional ICloseable.
 */
using MineRia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace NormeVex.ViewModel
{
    public abstract class LogModelBase<T> : LogModelBase, ISerializable where T : Serializable, new()
    {
        protected LogModelBase()
        {
            this.BackingStore = new T();
        }

        protected LogModelBase(T data)
        {
            // A null argument is replaced, so BackingStore is not null after either constructor.
            if (data == null)
                data = new T();
            this.BackingStore = data;
        }

        protected static T2[] UpdateBackingStore<T1, T2>(IList<T1> list)
            where T1 : ModelBase<T2>
            where T2 : Serializable, new()
        {
            // A null list gives an empty array, and each model contributes its own backing store
            // in list order.
            if (list == null)
                return new T2[0];
            return list.Select(x => x.BackingStore).ToArray();
        }

        [XmlIgnore]
        public T BackingStore { get; protected set; }

        public void Serialize(string filename)
        {
            XmlHelper.Serialize<T>(this.BackingStore, filename, true);
        }

        public void Serialize(Stream stream)
        {
            XmlHelper.SerializeToStream<T>(this.BackingStore, stream, true);
        }

        public object SerializedObject { get { return this.BackingStore; } }
    }

    public abstract class LogModelBase : ModelBase
    {
        private List<String> UnprocessedMessages = new List<String>();
        private String PreviousMessages;
        private int MaxLength = 4096;

        protected LogModelBase()
        {
        }

        private String _LogHistory;
        public String LogHistory
        {
            get
            {
                return _LogHistory;
            }
            set
            {
                _LogHistory = value;
                NotifyPropertyChanged("LogHistory");
            }
        }

        private void Log(String[] formattedMessages)
        {
            var newMessagesString = String.Empty;
            foreach (var formattedMessage in formattedMessages)
            {
                ErrorLog.Log(ErrorLogType.Verbose, formattedMessage);
                // Every message ends with "\r\n", so while the text is over the limit it still
                // holds a '\n' and each trim pass shortens it; a message with its own line breaks
                // is trimmed line by line as well.
                newMessagesString += formattedMessage + "\r\n";
            }

            this.InvokeAction(() =>
            {
                // PreviousMessages starts null, and string concatenation treats null as empty.
                this.PreviousMessages += newMessagesString;
                while (this.PreviousMessages.Length > this.MaxLength)
                {
                    // Example: with 4100 characters and a first line of 50, one pass removes that
                    // line and leaves 4050, which is within the limit.
                    var lineBreakIndex = this.PreviousMessages.IndexOf('\n');
                    this.PreviousMessages = this.PreviousMessages.Remove(0, lineBreakIndex + 1); // trim lines rather than substring
                }

                this.LogHistory = this.PreviousMessages;
            });
        }

        protected void Log(String unformattedMessage)
        {
            this.QueueFormattedMessage(String.Format("{0}: {1}", DateTime.Now.ToLocalTime(), unformattedMessage));
        }

        private void QueueFormattedMessage(string message)
        {
            lock (this.UnprocessedMessages)
            {
                this.UnprocessedMessages.Add(message);
            }

            // Each message queues a task, but one task drains everything pending, so a later task
            // can find the list empty and do nothing.
            this.ProcessMessagesAsync();
        }

        private Object processMessagesLock = new Object();
        private void ProcessMessagesAsync()
        {
            QueueTask(() =>
            {
                // Draining and logging happen under one lock, so batches reach Log in the order
                // they were taken and never interleave.
                lock (this.processMessagesLock)
                {
                    String[] toLog = null;

                    lock (this.UnprocessedMessages)
                    {
                        toLog = this.UnprocessedMessages.ToArray();
                        this.UnprocessedMessages.Clear();
                    }

                    if (toLog != null && toLog.Length > 0)
                    {
                        this.Log(toLog);
                    }
                }
            });
        }
    }

    public abstract class CloseableLogModelBase : LogModelBase
    {
        protected CloseableLogModelBase()
        {

        }

        [XmlIgnore]
        public ICloseable Closeable
        {
            get;
            set;
        }

        protected bool RequestConfirmClose(string message)
        {
            var closeable = this.Closeable;

            // With no Closeable attached there is nothing to ask, so closing is allowed.
            return closeable == null || closeable.ConfirmClose(message);
        }

        protected bool RequestClose(bool? dialogResult = null)
        {
            // The property is read once, so a Closeable replaced meanwhile is not mixed with the
            // old one. DialogResult is set only for dialogs and before Close, and false means
            // nothing was closed.
            var closeable = this.Closeable;
            if (closeable != null)
            {
                if (closeable.IsDialog)
                {
                    closeable.DialogResult = dialogResult;
                }
                closeable.Close();
                return true;
            }

            return false;
        }
    }
}
