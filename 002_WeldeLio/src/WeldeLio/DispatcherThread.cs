/*
 * Runs a WPF Dispatcher on a dedicated, named thread so that work can be posted to it from other
 * threads. The constructor starts the thread and blocks until the thread has created its
 * dispatcher, then hooks UnhandledException so errors are re-raised through OnDispatcherError.
 * RunOnThread queues actions asynchronously, and Dispose asks the dispatcher to shut down, waits
 * for the stopped flag and joins the thread. The started and stopped flags are shared between the
 * two threads and are read and written only through SynchronizationUtils, with this instance as
 * the lock.
 */
using System;
using System.Linq;
using System.Windows;
using System.Threading;
using System.Windows.Threading;
using Utils;

namespace WeldeLio
{
    public sealed class DispatcherThread : IDisposable
    {
        public event OnDispatcherError OnDispatcherError;

        private Thread WorkerThread { get; }

        private bool WorkerThreadStarted { get; set; }

        private bool WorkerThreadStopped { get; set; }

        private Dispatcher WorkerThreadDispatcher { get; }

        public string Name { get; }

        public Dispatcher Dispatcher => WorkerThreadDispatcher;

        public DispatcherThread(string name)
        {
            this.Name = name;

            WorkerThreadStarted = false;
            WorkerThreadStopped = false;

            // The thread procedure just needs to run the dispatcher
            // The dispatcher will be obtained afterwards since it's
            // guarenteed to exist by the time we signal back.
            WorkerThread = new Thread(() =>
            {
                // Touching CurrentDispatcher creates this thread's dispatcher. It must exist
                // before the started flag is set, because the constructor calls
                // Dispatcher.FromThread right after waiting, and that returns null for a thread
                // without one.
                var _ = Dispatcher.CurrentDispatcher;

                NotifyCondition(() =>
                {
                    WorkerThreadStarted = true;
                });

                try
                {
                    // PushFrame runs the message loop until the dispatcher shuts down. The finally
                    // sets the stopped flag even if the loop exits with an exception, so Dispose
                    // does not wait forever.
                    Dispatcher.PushFrame(new DispatcherFrame());
                }
                finally
                {
                    NotifyCondition(() =>
                    {
                        WorkerThreadStopped = true;
                    });
                }
            });

            WorkerThread.Name = name;
            WorkerThread.Start();

            // Wait for the thread to start
            WaitForCondition(() => WorkerThreadStarted);

            this.WorkerThreadDispatcher = Dispatcher.FromThread(WorkerThread);
            this.WorkerThreadDispatcher
                .UnhandledException += (sender, eventArgs) =>
                {
                    // Subscribers receive only the exception, so Handled is never set here and the
                    // dispatcher still rethrows the exception on the worker thread.
                    OnDispatcherError?.Invoke(eventArgs.Exception);
                };
        }

        private void Synchronized(Action action)
        {
            SynchronizationUtils.Synchronized(this, action);
        }

        private void WaitForCondition(Func<bool> isConditionSatisfied)
        {
            SynchronizationUtils.WaitForCondition(this, isConditionSatisfied);
        }

        private void NotifyCondition(Action setCondition)
        {
            SynchronizationUtils.NotifyCondition(this, setCondition);
        }

        public void RunOnThread(Action action)
        {
            WorkerThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        // IDisposable

        /// <summary>
        /// Disposes all allocated resources after ending processing of
        /// pending items.
        /// </summary>
        public void Dispose()
        {
            // Shutdown is queued at Normal priority behind items already queued at that priority,
            // so earlier RunOnThread actions run first; InvokeShutdown then ends the PushFrame
            // loop.
            WorkerThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(WorkerThreadDispatcher.InvokeShutdown));
            WaitForCondition(() => WorkerThreadStopped);
            // Once the dispatcher is shut down, join the thread
            WorkerThread.Join();
        }
    }
}
