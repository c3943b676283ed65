// Stand-in for Android.App.Application, Activity and their attributes (Mono.Android). The lifecycle is
// driven by ActivityHost on the main looper, in Android's order.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
    }

    public class Application : Context
    {
        static Application current;
        readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        public Application()
        {
            current = current ?? this;
        }

        /// <summary>
        /// The application context; one application runs in the process.
        /// </summary>
        public static Context Context => current ?? new Application();

        public override Context ApplicationContext => this;

        public virtual void OnCreate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (callbacks)
                callbacks.Add(callback);
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (callbacks)
                callbacks.Remove(callback);
        }

        internal void Notify(Action<IActivityLifecycleCallbacks> call)
        {
            IActivityLifecycleCallbacks[] list;
            lock (callbacks)
                list = callbacks.ToArray();
            foreach (var callback in list)
                call(callback);
        }

        public interface IActivityLifecycleCallbacks : Android.Runtime.IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public class Activity : Context
    {
        internal enum State
        {
            Initialized,
            Created,
            Started,
            Resumed,
            Paused,
            Stopped,
            Destroyed
        }

        internal State LifecycleState;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        ScreenOrientation requestedOrientation = ScreenOrientation.Unspecified;

        public Intent Intent { get; set; }

        public Application Application => (Application)Application.Context;

        public bool IsFinishing { get; internal set; }

        /// <summary>
        /// In this stub the title is only stored, unlike Android, where setting it updates the
        /// window's title or action bar.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The root of the activity's views (the window's content frame).
        /// </summary>
        internal View ContentView { get; private set; }

        public virtual ScreenOrientation RequestedOrientation
        {
            get => requestedOrientation;
            // In this stub the setter only stores the value and the screen never rotates, unlike
            // Android, where setting the requested orientation can rotate the display and restart
            // the activity for the configuration change.
            set => requestedOrientation = value;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnBackPressed() => Finish();

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                e.StartTracking();
                return true;
            }
            return false;
        }

        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back && e.IsTracking)
            {
                OnBackPressed();
                return true;
            }
            return false;
        }

        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            switch (e.Action)
            {
                case KeyEventActions.Down:
                    return OnKeyDown(e.KeyCode, e);
                case KeyEventActions.Up:
                    return OnKeyUp(e.KeyCode, e);
                default:
                    return false;
            }
        }

        public virtual bool DispatchTouchEvent(MotionEvent ev) => ContentView?.DispatchTouchEvent(ev) ?? false;

        public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.From(this).Inflate(layoutResID, null));

        public virtual void SetContentView(View view)
        {
            ContentView = view;
            // In this stub the new view is laid out at once to the full display size, unlike
            // Android, which measures and lays out the view on a later layout pass within the
            // window's decor.
            var metrics = Resources.DisplayMetrics;
            view.Layout(0, 0, metrics.WidthPixels, metrics.HeightPixels);
        }

        public View FindViewById(int id) => ContentView?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public void StartActivityForResult(Intent intent, int requestCode) => ActivityHost.StartActivity(intent, this, requestCode);

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            Looper.MainLooper.Post(() => ActivityHost.Complete(this));
        }

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                Looper.MainLooper.Post(action);
        }

        internal void PerformCreate(Bundle bundle)
        {
            LifecycleState = State.Created;
            // In this stub the lifecycle callbacks run after the override returns, whether or not
            // it calls the base method, unlike Android, which throws SuperNotCalledException when
            // a lifecycle override skips its base call.
            OnCreate(bundle);
            Application.Notify(c => c.OnActivityCreated(this, bundle));
        }

        internal void PerformStart()
        {
            if (LifecycleState == State.Stopped)
                OnRestart();
            LifecycleState = State.Started;
            OnStart();
            Application.Notify(c => c.OnActivityStarted(this));
        }

        internal void PerformResume()
        {
            LifecycleState = State.Resumed;
            OnResume();
            Application.Notify(c => c.OnActivityResumed(this));
        }

        internal void PerformPause()
        {
            LifecycleState = State.Paused;
            OnPause();
            Application.Notify(c => c.OnActivityPaused(this));
        }

        internal void PerformStop()
        {
            LifecycleState = State.Stopped;
            OnStop();
            Application.Notify(c => c.OnActivityStopped(this));
        }

        internal void PerformDestroy()
        {
            LifecycleState = State.Destroyed;
            OnDestroy();
            Application.Notify(c => c.OnActivityDestroyed(this));
        }

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }
}
