// Stand-in for MvvmCross' main-thread dispatcher: runs work on the Xamarin.Forms UI thread.
// Before Xamarin.Forms is initialised there is no UI thread, so the work runs inline.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MvvmCross.Base
{
    public static class MvxMainThread
    {
        public static bool IsMainThread
        {
            get
            {
                try
                {
                    return !Device.IsInvokeRequired;
                }
                catch (InvalidOperationException)
                {
                    // Forms.Init has not run: no platform, no UI thread.
                    return true;
                }
            }
        }

        public static void Run(Action action)
        {
            if (IsMainThread)
                action();
            else
                Device.BeginInvokeOnMainThread(action);
        }

        public static Task RunAsync(Action action)
        {
            if (!IsMainThread)
                return Device.InvokeOnMainThreadAsync(action);

            action();
            return Task.CompletedTask;
        }

        public static Task RunAsync(Func<Task> action)
        {
            return IsMainThread ? action() : Device.InvokeOnMainThreadAsync(action);
        }
    }
}
