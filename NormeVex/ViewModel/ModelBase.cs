using System.Threading.Tasks;
using System.Windows.Threading;
using MineRia;
using NormeVex.Collections;
using NormeVex.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using System.Xml.Serialization;

namespace NormeVex.ViewModel
{
    /// <summary>
    /// Base for view models: marshals work to a shared UI dispatcher, runs refreshes in the
    /// background and raises property change notifications.
    /// </summary>
    public abstract class ModelBase : IModelBase, INotifyPropertyChanged
    {
        #region Static

        /// <summary>
        /// Shared by every model. When null, the calling thread's own dispatcher is used, so
        /// actions then run inline on whatever thread calls.
        /// </summary>
        public static Dispatcher Dispatcher { get; set; }
        public static TaskFactory TaskFactory { get; set; }

        /// <summary>
        /// Executes or schedules a function based on whether or not the dispatcher is current trying to access the thread.
        /// The function is executed synchronously, meaning that the calling thread will be halted until the code has run its course.
        /// </summary>
        /// <param name="a">The inner code to run</param>
        public void InvokeAction(Action a)
        {
            InvokeAction(Dispatcher, a);
        }

        public T InvokeAction<T>(Func<T> a)
        {
            var ret = default(T);
            
            // ret is only assigned if the action actually runs; a cancelled dispatcher call leaves
            // default(T).
            InvokeAction(() =>
            {
                ret = a();
            });

            return ret;
        }

        /// <summary>
        /// Executes or schedules a function based on whether or not the dispatcher is current trying to access the thread.
        /// The function is executed synchronously, meaning that the calling thread will be halted until the code has run its course.
        /// This allows us to return a value from the inner function.
        /// </summary>
        /// <typeparam name="T">Type of value that gets returned from the inner function</typeparam>
        /// <param name="dispatcher">The dispatcher that controls the UI thread.</param>
        /// <param name="action">The inner code to run</param>
        /// <returns>The value from the inner function.</returns>
        public static T InvokeAction<T>(Dispatcher dispatcher, Func<T> action)
        {
            var ret = default(T);

            InvokeAction(dispatcher, () =>
            {
                // A null action is skipped and default(T) is returned.
                if (action != null)
                    ret = action();
            });

            return ret;
        }

        /// <summary>
        /// Executes or schedules a function based on whether or not the dispatcher is current trying to access the thread.
        /// The function is executed synchronously, meaning that the calling thread will be halted until the code has run its course.
        /// </summary>
        /// <param name="dispatcher">The dispatcher that controls the UI thread.</param>
        /// <param name="action">The inner code to run</param>
        public static void InvokeAction(Dispatcher dispatcher, Action action)
        {
            // CurrentDispatcher belongs to the calling thread, so CheckAccess below is then true
            // and the action runs inline.
            if (dispatcher == null)
                dispatcher = Dispatcher.CurrentDispatcher;

            if (dispatcher.CheckAccess())
                action();
            else
            {
                try
                {
                    // Blocks until the UI thread has run the action; an exception thrown by the
                    // action is rethrown here. The call sits in a lambda so that Mono, whose WindowsBase
                    // lacks Invoke(Action), can still compile this method for the inline path.
                    new Action(() => dispatcher.Invoke(action))();
                }
                catch (TaskCanceledException)
                {
                } // We don't really care about TaskCanceledExceptions. (They show up when closing the application.)
            }
        }

        /// <summary>
        /// Executes or schedules a function based on whether or not the dispatcher is current trying to access the thread.
        /// The function is scheduled asynchronously, allowing the process that has called ScheduleAction to continue running concurrently with the scheduled function.
        /// You have no control over the source thread that executes the passed function in this case.
        /// Use ScheduleAction instead of Dispatcher.Invoke to safely minimize your use of the Dispatcher.
        /// </summary>
        /// <param name="a">The inner code to run.</param>
        public void ScheduleAction(Action a)
        {
            ScheduleAction(Dispatcher, a);
        }

        /// <summary>
        /// Executes or schedules a function based on whether or not the dispatcher is current trying to access the thread.
        /// The function is scheduled asynchronously, allowing the process that has called ScheduleAction to continue running concurrently with the scheduled function.
        /// You have no control over the source thread that executes the passed function in this case.
        /// Use ScheduleAction instead of Dispatcher.Invoke to safely minimize your use of the Dispatcher.
        /// </summary>
        /// <param name="action">The inner code to run.</param>
        public static void ScheduleAction(Dispatcher dispatcher, Action action)
        {
            if (dispatcher == null)
                dispatcher = Dispatcher.CurrentDispatcher;

            // On the dispatcher thread the action runs at once and finishes before this returns.
            // From any other thread it is only queued, so the caller must not rely on its effects
            // yet.
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// The task is not returned, so nothing can wait on it. Falls back to the default factory
        /// when no TaskFactory is set.
        /// </summary>
        public static void QueueTask(Action a)
        {
            (TaskFactory ?? Task.Factory).StartNew(() => { a(); });
        }

        /// <summary>
        /// Use this function to initiate a PropertyChanged event on yourself.
        /// </summary>
        /// <param name="propertyName">The name of the property that raised the event.</param>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Updates a UI-bound ObservableCollection with an IList. This clears the ObservableCollection and replaces it with the new data, or appends to it depending on the value of append.
        /// </summary>
        /// <typeparam name="T">The type of item being updated.</typeparam>
        /// <param name="append">Whether to append the new data to the ObservableCollection</param>
        /// <param name="collection">The ObservableCollection to update</param>
        /// <param name="newData">The new data from the database</param>
        public void UpdateCollection<T>(ObservableCollection<T> collection, IList<T> newData, bool append = false)
        {
            // Clear and AddRange happen together in one call on the UI thread, where bound
            // collections must be changed.
            InvokeAction(() =>
            {
                if (!append)
                    collection.Clear();

                collection.AddRange(newData);
            });
        }

        #endregion
        
        #region Members

        [XmlIgnore, Browsable(false)]
        public Action<bool> CloseAction { get; set; }

        bool _IsRefreshing;
        readonly object refreshLock = new object();

        [XmlIgnore, Browsable(false)]
        public bool IsRefreshing
        {
            get { return _IsRefreshing; }
            // Raises the event on every set, even when the value is unchanged.
            set { _IsRefreshing = value; NotifyPropertyChanged("IsRefreshing"); }
        }

        protected virtual void DoRefresh()
        {
            // Do nothing
        }

        /// <summary>
        /// Calls made while a refresh is running are dropped, not queued. With async the work runs
        /// on a task via QueueTask and this returns at once.
        /// </summary>
        public virtual void Refresh(Action postStep = null, bool async = true)
        {
            if (IsRefreshing)
                return;

            if (async)
            {
                QueueTask(() =>
                {
                    // Passes false so the background call takes the synchronous path below.
                    Refresh(postStep, false);
                });
                return; // To leave the current look and go blow the new call
            }

            var ran = false;
            var started = false;
            
            try
            {
                // Checked and set under the lock, so two threads cannot both start a refresh.
                lock (refreshLock)
                {
                    started = !_IsRefreshing;
                    _IsRefreshing = true;
                }
                if (started)
                {
                    IsRefreshing = true;
                    DoRefresh();
                    // Set only after DoRefresh returns normally, so an exception from DoRefresh
                    // skips postStep and propagates to the caller, or to the task when async.
                    ran = true;
                }
            }
            finally
            {
                // Cleared even when DoRefresh throws, so later refreshes are not blocked; a call
                // that started no refresh leaves the running one's flag alone.
                if (started)
                    IsRefreshing = false;
            }

            try
            {
                // postStep runs after IsRefreshing is false, so it may itself start another
                // refresh.
                if (ran)
                    postStep?.Invoke();
            }
            catch (Exception)
            {
                // Reaches the caller as DoRefresh's exception does, or the task when async.
                throw;
            }
        }

        protected void ForEach<T>(IEnumerable<T> source, Action<T> body, bool inParallel)
        {
            // With inParallel, body runs concurrently on pool threads in no set order and must be
            // thread-safe. Both paths return only after every item is processed.
            if (inParallel)
                Parallel.ForEach(source, body);
            else foreach (var it in source)
                body(it);
        }

        #endregion
    }
}
