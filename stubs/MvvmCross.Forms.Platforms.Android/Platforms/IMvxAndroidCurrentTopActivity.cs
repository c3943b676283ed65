// Stand-in for MvvmCross' IMvxAndroidCurrentTopActivity and the lifecycle monitor behind it: the activity
// last created, started or resumed, followed through the application's activity-lifecycle callbacks.
using Android.App;
using Android.OS;

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }

    public class MvxLifecycleMonitorCurrentTopActivity : Java.Lang.Object, IMvxAndroidCurrentTopActivity, Application.IActivityLifecycleCallbacks
    {
        public MvxLifecycleMonitorCurrentTopActivity(Application application)
        {
            application?.RegisterActivityLifecycleCallbacks(this);
        }

        public Activity Activity { get; private set; }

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
