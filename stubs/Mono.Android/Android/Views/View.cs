// Stand-in for Android.Views.View and ViewGroup (Mono.Android): a view tree with ids, layout bounds,
// click and touch listeners, and touch dispatch from a group to the child under the finger.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Runtime;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0
    }

    public interface IViewParent : IJavaObject
    {
    }

    public class View : Java.Lang.Object
    {
        static int lastId;

        IOnClickListener clickListener;
        IOnTouchListener touchListener;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public virtual int Id { get; set; }

        public IViewParent Parent { get; internal set; }

        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;

        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }

        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool DrawingCacheEnabled { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        internal bool HasClickListener => clickListener != null || Click != null;

        public event EventHandler Click;

        public event EventHandler<TouchEventArgs> Touch;

        public static int GenerateViewId() => Interlocked.Increment(ref lastId);

        public void Layout(int l, int t, int r, int b)
        {
            var changed = l != Left || t != Top || r != Right || b != Bottom;
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
            // OnLayout runs on every call here, even with unchanged bounds. Android skips it in
            // that case unless the view is marked as needing layout.
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        /// <summary>
        /// The size is taken from the spec whatever its mode. Android's default also weighs the
        /// mode and the view's minimum size.
        /// </summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
            => SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        /// <summary>
        /// Bounds come from the Forms layout, so there is nothing to lay out again here.
        /// </summary>
        public virtual void RequestLayout()
        {
        }

        /// <summary>
        /// Screen position of the top-left corner: the sum of the offsets up to the root view.
        /// </summary>
        public void GetLocationOnScreen(int[] location)
        {
            int x = 0, y = 0;
            for (View view = this; view != null; view = view.Parent as View)
            {
                x += view.Left;
                y += view.Top;
            }
            location[0] = x;
            location[1] = y;
        }

        public void SetOnClickListener(IOnClickListener listener) => clickListener = listener;

        public void SetOnTouchListener(IOnTouchListener listener) => touchListener = listener;

        public virtual bool PerformClick()
        {
            if (!HasClickListener)
                return false;
            // The listener and the Click handlers both run here. In Xamarin.Android, Click is
            // carried by the view's one click listener, so setting a listener replaces it.
            clickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (touchListener != null && Enabled && touchListener.OnTouch(this, e))
                return true;
            if (Touch != null && Enabled)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                    return true;
            }
            return OnTouchEvent(e);
        }

        /// <summary>
        /// A clickable view takes the whole gesture and clicks when the finger comes up.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (!HasClickListener && !Clickable)
                return false;
            // Any Up clicks here, wherever the finger lifts. Android clicks only when the press is
            // still inside the view.
            if (e.ActionMasked == MotionEventActions.Up && Enabled)
                PerformClick();
            return true;
        }

        public View FindViewById(int id) => FindViewTraversal(id);

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public bool Post(Action action)
        {
            Android.OS.Looper.MainLooper.Post(action);
            return true;
        }

        public bool Post(Java.Lang.IRunnable action) => Post(action.Run);

        public interface IOnClickListener : IJavaObject
        {
            void OnClick(View v);
        }

        public interface IOnTouchListener : IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }

        public static class MeasureSpec
        {
            const int ModeMask = 0x3 << 30;

            public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;
        }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();
        View touchTarget;

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public virtual void AddView(View child) => AddView(child, -1);

        /// <summary>
        /// A child that already has a parent is moved here, and an index outside the list appends.
        /// Android throws in both cases.
        /// </summary>
        public virtual void AddView(View child, int index)
        {
            (child.Parent as ViewGroup)?.RemoveView(child);
            if (index < 0 || index > children.Count)
                children.Add(child);
            else
                children.Insert(index, child);
            child.Parent = this;
        }

        public virtual void AddView(View child, LayoutParams layoutParams)
        {
            child.LayoutParameters = layoutParams;
            AddView(child);
        }

        public virtual void RemoveView(View view)
        {
            if (children.Remove(view))
                view.Parent = null;
            if (touchTarget == view)
                touchTarget = null;
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
                return this;
            foreach (var child in children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// A press goes to the topmost visible child under the finger that takes it; the rest of the
        /// gesture follows it there. What no child takes, the group handles itself.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // No intercept step runs before the children, and only the first pointer is
            // hit-tested.
            if (e.ActionMasked == MotionEventActions.Down)
            {
                touchTarget = null;
                for (var i = children.Count - 1; i >= 0; i--)
                {
                    var child = children[i];
                    if (child.Visibility != ViewStates.Visible || !Contains(child, e.GetX(), e.GetY()))
                        continue;
                    if (DispatchToChild(child, e))
                    {
                        touchTarget = child;
                        return true;
                    }
                }
                return base.DispatchTouchEvent(e);
            }
            if (touchTarget != null)
            {
                var target = touchTarget;
                if (e.ActionMasked == MotionEventActions.Up || e.ActionMasked == MotionEventActions.Cancel)
                    touchTarget = null;
                return DispatchToChild(target, e);
            }
            return base.DispatchTouchEvent(e);
        }

        static bool Contains(View child, float x, float y) => x >= child.Left && x < child.Right && y >= child.Top && y < child.Bottom;

        static bool DispatchToChild(View child, MotionEvent e)
        {
            e.OffsetLocation(-child.Left, -child.Top);
            try
            {
                return child.DispatchTouchEvent(e);
            }
            finally
            {
                e.OffsetLocation(child.Left, child.Top);
            }
        }

        public class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        /// <summary>
        /// No layout files are compiled: a layout inflates to an empty frame carrying the layout's id.
        /// </summary>
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = new Android.Widget.FrameLayout(context) { Id = resource };
            // The new frame is returned even when it is attached. Android returns the root in that
            // case.
            if (root != null && attachToRoot)
                root.AddView(view);
            return view;
        }
    }
}
