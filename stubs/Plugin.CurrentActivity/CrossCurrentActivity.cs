// Stand-in for Plugin.CurrentActivity: tracks the activity in the foreground through the application's
// activity-lifecycle callbacks, or as set explicitly.
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        static readonly Lazy<ICurrentActivity> current = new Lazy<ICurrentActivity>(() => new CurrentActivityImplementation());

        public static ICurrentActivity Current => current.Value;
    }

    /// <summary>
    /// Plugin.CurrentActivity's ICurrentActivity also offers an ActivityStateChanged event and
    /// WaitForActivityAsync; this stub has neither, so lifecycle changes are seen only by reading
    /// Activity.
    /// </summary>
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        Context AppContext { get; }

        void Init(Application application);

        void Init(Activity activity, Bundle bundle);
    }

    class CurrentActivityImplementation : Java.Lang.Object, ICurrentActivity, Application.IActivityLifecycleCallbacks
    {
        Application application;
        WeakReference<Activity> activity;

        public Activity Activity
        {
            get => activity != null && activity.TryGetTarget(out var a) ? a : null;
            set => activity = value == null ? null : new WeakReference<Activity>(value);
        }

        public Context AppContext => Application.Context;

        /// <summary>
        /// From here on the activity that was last created, started or resumed is the current one.
        /// </summary>
        public void Init(Application application)
        {
            if (this.application == application)
                return;
            this.application?.UnregisterActivityLifecycleCallbacks(this);
            this.application = application;
            application.RegisterActivityLifecycleCallbacks(this);
        }

        public void Init(Activity activity, Bundle bundle)
        {
            Init(activity.Application);
            Activity = activity;
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState) => Activity = activity;

        public void OnActivityStarted(Activity activity) => Activity = activity;

        public void OnActivityResumed(Activity activity) => Activity = activity;

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }

        public void OnActivityDestroyed(Activity activity)
        {
            if (Activity == activity)
                Activity = null;
        }
    }
}
