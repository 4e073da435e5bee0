using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace belreren.Helpers
{
    /// <summary>
    /// Runs work on the application's UI thread; with no application, work runs inline.
    /// </summary>
    public static class DispatcherHelper
    {
        private static Dispatcher UIDispatcher => Application.Current?.Dispatcher;

        private static bool IsOnUI => UIDispatcher == null || UIDispatcher.CheckAccess();

        /// <summary>
        /// Runs the action at once on the UI thread, otherwise queues it there without waiting.
        /// </summary>
        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (IsOnUI)
                action();
            else
                UIDispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Runs the action at once on the UI thread, otherwise runs it there and waits.
        /// </summary>
        public static void CheckInvokeOnUI(Action action)
        {
            if (IsOnUI)
                action();
            else
                UIDispatcher.Invoke(action);
        }

        public static Task RunAsyncOnUI(Action action)
        {
            return RunAsyncOnUI(action, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Queues the action on the UI thread; the task completes when it has run.
        /// </summary>
        public static Task RunAsyncOnUI(Action action, DispatcherPriority priority)
        {
            var dispatcher = UIDispatcher;
            if (dispatcher == null)
            {
                action();
                return Task.CompletedTask;
            }
            return dispatcher.InvokeAsync(action, priority).Task;
        }

        public static void InvokeOnUI(Action action)
        {
            InvokeOnUI(action, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it.
        /// </summary>
        public static void InvokeOnUI(Action action, DispatcherPriority priority)
        {
            var dispatcher = UIDispatcher;
            if (dispatcher == null)
                action();
            else
                dispatcher.Invoke(action, priority);
        }

        /// <summary>
        /// Runs the function on the UI thread, waits for it and returns its result.
        /// </summary>
        public static T InvokeSynchronouslyOnUI<T>(Func<T> func, DispatcherPriority priority)
        {
            var dispatcher = UIDispatcher;
            return dispatcher == null ? func() : dispatcher.Invoke(func, priority);
        }
    }
}
