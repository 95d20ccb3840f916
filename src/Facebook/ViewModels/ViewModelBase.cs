/*
 * Provides the shared base for view models. It has a lock-free PropertyChanged event, change
 * notices that are always posted to the UI dispatcher, and static user state that every view model
 * instance sees. Derived classes call RaisePropertyChanged with either a name or a lambda such as
 * () => CurrentUser, and both paths end in the two-argument overload. ExecuteOnUIThread comes in a
 * fire-and-forget form and a Task form, which waits on a pool thread until the dispatcher has run
 * the action.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using Facebook.Services;
using System.Threading.Tasks;
using System.Threading;
using Facebook.Models;
using Facebook.Common.Instrumentation;

namespace Facebook.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {

        /// <summary>
        /// One static instance is handed out by PerformanceTimer to every view model.
        /// </summary>
        private static readonly IPerformanceTimer PerformanceTimerInstance = new StubPerformanceTimer();

        /// <summary>
        /// The static fields are shared by all view models, but a CurrentUser change only notifies
        /// listeners of the instance whose setter ran.
        /// </summary>
        private static User currentUser;
        private PropertyChangedEventHandler propertyChanged;
        private bool dataLoadFailed;
        private static UserVm userVm;
        private static String loggedInUserId;

        public abstract void UnwireEventHandlers();

        public IPerformanceTimer PerformanceTimer
        {
            get { return PerformanceTimerInstance; }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Adds the handler without a lock: build the combined delegate from a snapshot,
                // then publish it only if the field still holds that snapshot.
                var prev = propertyChanged;
                PropertyChangedEventHandler comparand;
                do
                {
                    comparand = prev;
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(comparand, value);
                    // CompareExchange returns the value it found; if another thread changed the
                    // field meanwhile, the loop rebuilds from that newer value.
                    prev = Interlocked.CompareExchange(ref propertyChanged, value2, comparand);
                }
                while (prev != comparand);
            }
            remove
            {
                var prev = propertyChanged;
                PropertyChangedEventHandler comparand;
                do
                {
                    comparand = prev;
                    // Same retry loop as add, using Delegate.Remove so a concurrent add or remove
                    // is never lost.
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(comparand, value);
                    prev = Interlocked.CompareExchange(ref propertyChanged, value2, comparand);
                }
                while (prev != comparand);
            }

        }

        public User CurrentUser
        {
            get
            {
                return currentUser;
            }

            set
            {
                // Skips the notice when the same reference is assigned again.
                if (currentUser != value)
                {
                    currentUser = value;
                    this.RaisePropertyChanged(() => CurrentUser);
                }
            }
        }

        public string LoggedInUserId
        {
            get { return loggedInUserId; }
            set { loggedInUserId = value; }
        }
        
         public UserVm UserVm
        {
            get { return userVm; }
            set { userVm = value; }
        }


        /// <summary>
        /// If more than one view model has the same classs, and each has
        /// different data associated with them, then we can raise the exception based
        /// on the exact isntance. Defaults to false
        /// </summary>
        public bool RaiseExceptions
        {
            get;
            set;
        }

        /// <summary>
        /// Failed to load data
        /// </summary>
        public bool DataLoadFailed
        {
            get { return this.dataLoadFailed; }
            // The notice goes out only on a real change, so setting true twice raises one event.
            protected set
            {
                if (dataLoadFailed != value)
                {
                    dataLoadFailed = value;
                    RaisePropertyChanged("DataLoadFailed");
                }
            }
        }

        /// <summary>
        /// Writes the same static storage that the LoggedInUserId property reads.
        /// </summary>
        public static void EnsureLoggedInUserIsSet(string loggedInUserId)
        {
            ViewModelBase.loggedInUserId = loggedInUserId;
        }


        // Runs the action on the UI thread; its exception is rethrown only when raiseExceptions is set
        protected static void ExecuteOnUIThread(Action action, bool raiseExceptions = false)
        {
            // Queues the action and returns at once; the caller never learns whether it ran or
            // failed.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    action.Invoke();
                }
                catch (Exception ex)
                {
                    // With raiseExceptions false, the exception is caught and dropped.
                    if (raiseExceptions)
                    {
                        throw ex;
                    }
                }
            });
        }

        // Execute the action, and return a task which can be monitored
        protected static Task ExecuteOnUIThread(Action action)
        {
            // two options : Its already the UI Thread, or it isnt, so do the appropriate action in each and return a task in either case
            if (Deployment.Current.Dispatcher.CheckAccess())
            {
                // Already on the UI thread, so the action runs synchronously before a task is
                // handed back.
                action.Invoke();
                return Task.Factory.StartNew(() => { });
            }

            // Off the UI thread, a pool task posts the action and blocks until the dispatcher
            // signals the event.
            return Task.Factory.StartNew(() =>
            {
                ManualResetEvent waitHandle = new ManualResetEvent(false);
                Exception error = null;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        action.Invoke();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        waitHandle.Set();
                    }
                });

                // wait for the MRE to get signalled, but timeout is possible
                bool success = waitHandle.WaitOne(600000);
                // 600000 ms is ten minutes; after that the task faults with a TimeoutException.
                if (!success)
                {
                    throw new TimeoutException("More than the allocated time expired waiting for a response from Deployment.Current.Dispatcher.BeginInvoke");
                }

                ((IDisposable)waitHandle).Dispose();
                if (error != null)
                {
                    throw error;
                }
            });
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            this.RaisePropertyChanged(this, propertyName);
        }

        protected void RaisePropertyChanged(object sender, string propertyName)
        {
            // Passes the instance's RaiseExceptions flag, so this call binds to the
            // fire-and-forget overload.
            ExecuteOnUIThread(() =>
            {
                // Reads the delegate once, so a concurrent remove cannot null it between the check
                // and the call.
                var handler = propertyChanged;
                if (handler != null)
                {
                    handler(sender, new PropertyChangedEventArgs(propertyName));
                }
            }, this.RaiseExceptions);

        }

        /// <summary>
        /// Only a lambda reading an instance property through a captured object is handled; any
        /// other shape is silently ignored.
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                return;
            }

            var body = propertyExpression.Body as MemberExpression;

            if (body != null)
            {
                // For () => CurrentUser inside a view model, this constant is the view model
                // itself, which becomes the sender.
                var constant = body.Expression as ConstantExpression;

                if (constant != null)
                {
                    var pi = body.Member as PropertyInfo;

                    if (pi != null)
                    {
                        // Compiles the constant into a lambda and invokes it to get the object
                        // holding the property.
                        var obj = Expression.Lambda(constant, new ParameterExpression[0]).Compile().DynamicInvoke(new object[0]);

                        this.RaisePropertyChanged(obj, pi.Name);
                    }
                }
            }
        }


    }
}
