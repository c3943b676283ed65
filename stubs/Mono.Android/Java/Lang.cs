// Stand-in for Java.Lang (Mono.Android): the Java object root with the value conversions the binding
// offers, runnables, the runtime's memory figures and the Java errors the app catches.
using System;

namespace Java.Lang
{
    public class Object : IDisposable, Android.Runtime.IJavaObject
    {
        /// <summary>
        /// The .NET value a boxed Java value (Float, Integer, float[] ...) carries.
        /// </summary>
        internal object Value;

        public Object()
        {
        }

        internal Object(object value)
        {
            Value = value;
        }

        /// <summary>
        /// Always zero in this stub, whereas in Mono.Android a live object's Handle is its JNI
        /// reference.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public override string ToString() => Value != null ? Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture) : base.ToString();

        public static implicit operator Object(int value) => new Object(value);
        public static implicit operator Object(long value) => new Object(value);
        public static implicit operator Object(float value) => new Object(value);
        public static implicit operator Object(double value) => new Object(value);
        public static implicit operator Object(bool value) => new Object(value);
        public static implicit operator Object(string value) => value == null ? null : new Object(value);
        public static implicit operator Object(float[] value) => value == null ? null : new Object(value);
        public static implicit operator Object(int[] value) => value == null ? null : new Object(value);

        public static explicit operator int(Object value) => Convert.ToInt32(value.Value);
        public static explicit operator long(Object value) => Convert.ToInt64(value.Value);
        public static explicit operator float(Object value) => Convert.ToSingle(value.Value);
        public static explicit operator double(Object value) => Convert.ToDouble(value.Value);
        public static explicit operator bool(Object value) => Convert.ToBoolean(value.Value);
        public static explicit operator string(Object value) => value?.ToString();
        public static explicit operator float[](Object value) => (float[])value?.Value;
        public static explicit operator int[](Object value) => (int[])value?.Value;
    }

    public interface IRunnable : Android.Runtime.IJavaObject, IDisposable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        readonly Action handler;

        public Runnable(Action handler)
        {
            this.handler = handler;
        }

        public void Run() => handler?.Invoke();
    }

    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }
    }

    public class Error : Throwable
    {
        public Error()
        {
        }

        public Error(string message) : base(message)
        {
        }
    }

    public class OutOfMemoryError : Error
    {
        public OutOfMemoryError()
        {
        }

        public OutOfMemoryError(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The Java heap is the .NET managed heap here: total is what the process holds, free the part
    /// of it the heap does not use, max the memory the runtime may take.
    /// </summary>
    public class Runtime : Object
    {
        static readonly Runtime current = new Runtime();

        public static Runtime GetRuntime() => current;

        public long TotalMemory() => System.Math.Max(Environment.WorkingSet, GC.GetTotalMemory(false));

        public long FreeMemory() => TotalMemory() - GC.GetTotalMemory(false);

        public long MaxMemory()
        {
            // GC.GetGCMemoryInfo is not in netstandard2.0; the runtime that runs the app has it.
            var info = typeof(GC).GetMethod("GetGCMemoryInfo", Type.EmptyTypes)?.Invoke(null, null);
            var available = info?.GetType().GetProperty("TotalAvailableMemoryBytes")?.GetValue(info);
            return available != null ? (long)available : TotalMemory();
        }
    }

    public static class JavaSystem
    {
        /// <summary>
        /// GC.Collect forces a collection at once, while Java's System.gc is only a request the
        /// runtime may ignore.
        /// </summary>
        public static void Gc() => GC.Collect();

        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    public static class Math
    {
        static readonly System.Random random = new System.Random();

        public static double Random()
        {
            lock (random)
                return random.NextDouble();
        }
    }
}

namespace Java.Lang.Reflect
{
    public static class Array
    {
        /// <summary>
        /// A value that is not an array fails the cast with InvalidCastException here, where Java's
        /// Array.getLength throws IllegalArgumentException.
        /// </summary>
        public static int GetLength(Java.Lang.Object array) => ((System.Array)array.Value).Length;

        public static float GetFloat(Java.Lang.Object array, int index) => System.Convert.ToSingle(((System.Array)array.Value).GetValue(index));
    }
}
