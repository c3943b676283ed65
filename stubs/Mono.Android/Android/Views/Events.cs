// Stand-in for Android.Views.MotionEvent, KeyEvent and their enums, GravityFlags and Surface (Mono.Android).
using System;

namespace Android.Views
{
    [Flags]
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        PointerDown = 5,
        PointerUp = 6
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        readonly int[] pointerIds;
        readonly float[] xs;
        readonly float[] ys;
        readonly int action;

        MotionEvent(int action, int[] pointerIds, float[] xs, float[] ys, long downTime, long eventTime)
        {
            this.action = action;
            this.pointerIds = pointerIds;
            this.xs = xs;
            this.ys = ys;
            DownTime = downTime;
            EventTime = eventTime;
        }

        /// <summary>
        /// A one-finger event whose pointer has the given id.
        /// </summary>
        internal static MotionEvent ObtainPointer(MotionEventActions action, float x, float y, int pointerId)
        {
            var now = Java.Lang.JavaSystem.CurrentTimeMillis();
            return new MotionEvent((int)action, new[] { pointerId }, new[] { x }, new[] { y }, now, now);
        }

        public long DownTime { get; }
        public long EventTime { get; }

        public MotionEventActions Action => (MotionEventActions)action;
        public MotionEventActions ActionMasked => (MotionEventActions)(action & 0xff);
        public int ActionIndex => (action & 0xff00) >> 8;
        public int PointerCount => pointerIds.Length;

        public int GetPointerId(int pointerIndex) => pointerIds[pointerIndex];
        public float GetX() => xs[0];
        public float GetY() => ys[0];
        public float GetX(int pointerIndex) => xs[pointerIndex];
        public float GetY(int pointerIndex) => ys[pointerIndex];

        public void OffsetLocation(float deltaX, float deltaY)
        {
            for (var i = 0; i < xs.Length; i++)
            {
                xs[i] += deltaX;
                ys[i] += deltaY;
            }
        }

        /// <summary>
        /// Recycle does nothing here. Android returns the event to a pool, after which the event
        /// must not be used.
        /// </summary>
        public void Recycle()
        {
        }
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
        Multiple = 2
    }

    public enum Keycode
    {
        Unknown = 0,
        Home = 3,
        Back = 4,
        VolumeUp = 24,
        VolumeDown = 25,
        Camera = 27,
        Enter = 66,
        Focus = 80,
        Menu = 82,
        Search = 84,
        Escape = 111
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
        /// <summary>
        /// IsTracking starts as true here, whereas Android reports false until StartTracking is
        /// called.
        /// </summary>
        public bool IsTracking { get; private set; } = true;

        public void StartTracking() => IsTracking = true;
    }

    [Flags]
    public enum GravityFlags
    {
        Left = 3,
        Right = 5,
        Center = 17,
        Top = 48,
        Bottom = 80,
        Start = 8388611,
        End = 8388613
    }

    /// <summary>
    /// A drawing surface handed to the camera; what is drawn on it goes to its consumer.
    /// </summary>
    public class Surface : Java.Lang.Object
    {
        internal Action<byte[]> Consumer;

        internal Surface(Action<byte[]> consumer)
        {
            Consumer = consumer;
        }

        /// <summary>
        /// The texture is ignored and Consumer stays null, so nothing drawn on this surface goes
        /// anywhere, unlike Android, where the frames go to the texture.
        /// </summary>
        public Surface(Android.Graphics.SurfaceTexture surfaceTexture)
        {
        }

        /// <summary>
        /// IsValid is always true here, even after Release.
        /// </summary>
        public bool IsValid => true;

        public void Release()
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Unspecified = 0,
        None = 1,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6
    }
}
