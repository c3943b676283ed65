// Stand-in for the AndroidX bindings the app calls (Fragment, AppCompat, DrawerLayout): fragments are
// created, attached to their container view and taken through their lifecycle when a transaction commits.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity { get; internal set; }

        public Context Context => Activity;

        public View View { get; internal set; }

        public bool IsResumed { get; internal set; }

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        FragmentManager fragmentManager;

        public FragmentManager SupportFragmentManager => fragmentManager ?? (fragmentManager = new FragmentManager(this));
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity activity;
        readonly List<Fragment> fragments = new List<Fragment>();

        internal FragmentManager(FragmentActivity activity)
        {
            this.activity = activity;
        }

        public IList<Fragment> Fragments => fragments.AsReadOnly();

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        readonly Dictionary<Fragment, string> tags = new Dictionary<Fragment, string>();

        /// <summary>
        /// Attaches the fragment, puts its view into the container with that id and brings it up to
        /// resumed.
        /// </summary>
        internal void Add(int containerViewId, Fragment fragment, string tag)
        {
            var container = activity.FindViewById(containerViewId) as ViewGroup;
            if (container == null)
                throw new ArgumentException("No view found for id " + containerViewId + " for fragment " + fragment);
            fragments.Add(fragment);
            if (tag != null)
                tags[fragment] = tag;
            fragment.Activity = activity;
            fragment.OnAttach(activity);
            fragment.OnCreate(null);
            var view = fragment.OnCreateView(LayoutInflater.From(activity), container, null);
            if (view != null)
            {
                fragment.View = view;
                container.AddView(view);
                view.Layout(0, 0, container.Width, container.Height);
                fragment.OnViewCreated(view, null);
            }
            // Each added fragment is taken straight to resumed here, whatever state the activity
            // is in; in AndroidX a fragment moves only as far as its host's lifecycle state.
            fragment.OnActivityCreated(null);
            fragment.OnStart();
            fragment.OnResume();
            fragment.IsResumed = true;
        }

        internal void Remove(Fragment fragment)
        {
            if (!fragments.Remove(fragment))
                return;
            tags.Remove(fragment);
            fragment.IsResumed = false;
            fragment.OnPause();
            fragment.OnStop();
            if (fragment.View != null)
            {
                fragment.OnDestroyView();
                (fragment.View.Parent as ViewGroup)?.RemoveView(fragment.View);
                fragment.View = null;
            }
            fragment.OnDestroy();
            fragment.OnDetach();
            fragment.Activity = null;
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<Action> operations = new List<Action>();
        static int lastCommit;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            operations.Add(() => manager.Add(containerViewId, fragment, tag));
            return this;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            operations.Add(() =>
            {
                // Only fragments whose view sits directly in the view with that id are removed
                // here, so one without a view stays; AndroidX removes every fragment added with
                // that container id.
                foreach (var existing in new List<Fragment>(manager.Fragments))
                    if (existing.View?.Parent is View parent && parent.Id == containerViewId)
                        manager.Remove(existing);
                manager.Add(containerViewId, fragment, null);
            });
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            operations.Add(() => manager.Remove(fragment));
            return this;
        }

        /// <summary>
        /// The operations run on the main looper after the current work, as Android schedules them.
        /// </summary>
        public int Commit()
        {
            var ops = operations.ToArray();
            Looper.MainLooper.Post(() =>
            {
                foreach (var op in ops)
                    op();
            });
            // Returns a rising positive count in this stub; AndroidX returns the back stack entry
            // id, or a negative number without addToBackStack, and throws when a transaction is
            // committed twice.
            return ++lastCommit;
        }

    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class AppCompatRadioButton : Android.Widget.RadioButton
    {
        public AppCompatRadioButton(Context context) : base(context)
        {
        }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    /// <summary>
    /// A layout whose start drawer (its first child) opens over the content (its second child).
    /// </summary>
    public class DrawerLayout : ViewGroup
    {
        bool open;

        public DrawerLayout(Context context) : base(context)
        {
        }

        public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;

        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;

        /// <summary>
        /// The gravity is ignored here and the events fire at once; AndroidX checks the drawer with
        /// that gravity and raises its events when the slide settles.
        /// </summary>
        public bool IsDrawerOpen(int drawerGravity) => open;

        /// <summary>
        /// The layout takes every touch that reaches it (to drag or close its drawer).
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e) => true;

        public void OpenDrawer(int gravity) => SetOpen(true);

        public void CloseDrawer(int gravity) => SetOpen(false);

        public void CloseDrawers() => SetOpen(false);

        void SetOpen(bool value)
        {
            if (open == value)
                return;
            open = value;
            var drawer = GetChildAt(0);
            if (value)
                DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(drawer));
            else
                DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(drawer));
        }

        public class DrawerOpenedEventArgs : EventArgs
        {
            public DrawerOpenedEventArgs(View drawerView)
            {
                DrawerView = drawerView;
            }

            public View DrawerView { get; }
        }

        public class DrawerClosedEventArgs : EventArgs
        {
            public DrawerClosedEventArgs(View drawerView)
            {
                DrawerView = drawerView;
            }

            public View DrawerView { get; }
        }
    }
}
