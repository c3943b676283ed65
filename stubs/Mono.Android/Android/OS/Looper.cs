// Stand-in for Android.OS.Looper and Handler (Mono.Android): the main looper is one thread that runs
// posted work in order and carries a SynchronizationContext, as the Android UI thread does.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        static readonly Lazy<Looper> main = new Lazy<Looper>(() => new Looper("main"));

        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        int busy;

        Looper(string name)
        {
            thread = new Thread(Loop) { Name = name, IsBackground = true };
            thread.Start();
        }

        public static Looper MainLooper => main.Value;

        public static Looper MyLooper() => main.IsValueCreated && main.Value.IsCurrentThread ? main.Value : null;

        internal bool IsCurrentThread => System.Threading.Thread.CurrentThread == thread;

        /// <summary>
        /// True when nothing is queued and nothing runs.
        /// </summary>
        internal bool IsIdle => queue.Count == 0 && Volatile.Read(ref busy) == 0;

        internal void Post(Action action)
        {
            Interlocked.Increment(ref busy);
            queue.Add(() =>
            {
                try
                {
                    action();
                }
                finally
                {
                    Interlocked.Decrement(ref busy);
                }
            });
        }

        /// <summary>
        /// Runs the action on this looper and waits for it; inline when already on it. An exception
        /// of the action is thrown to the caller.
        /// </summary>
        internal T Send<T>(Func<T> func)
        {
            if (IsCurrentThread)
                return func();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // An exception on the UI thread would end the app; here it is reported and the
                    // looper goes on, so the host can show it.
                    Android.App.ActivityHost.ReportError(e);
                }
            }
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper looper;

            public LooperSynchronizationContext(Looper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => looper.Send<object>(() =>
            {
                d(state);
                return null;
            });

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper)
        {
        }

        public Handler(Looper looper)
        {
            Looper = looper;
        }

        public Looper Looper { get; }

        public bool Post(Java.Lang.IRunnable runnable)
        {
            Looper.Post(runnable.Run);
            return true;
        }

        public bool Post(Action action)
        {
            Looper.Post(action);
            return true;
        }
    }
}
