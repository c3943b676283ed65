// Stand-in for Xamarin.Essentials.MainThread: hands the action to the Xamarin.Forms main thread
// that the platform put in place, or runs it at once where Xamarin.Forms is not started.
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (FormsStarted)
                Device.BeginInvokeOnMainThread(action);
            else
                action();
        }

        static bool FormsStarted
        {
            get
            {
                try
                {
                    return Device.PlatformServices != null;
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            }
        }
    }
}
