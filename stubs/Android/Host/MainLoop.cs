// Stand-in for Android's main looper: one thread runs the UI work queue, as on a phone. Posted work,
// await continuations (through its SynchronizationContext) and timers all run on that thread.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace StandIn
{
    public static class MainLoop
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static volatile bool quit;
        static readonly ConcurrentDictionary<Timer, bool> timers = new ConcurrentDictionary<Timer, bool>();

        public static Thread Thread { get; private set; }

        /// <summary>The exception that crashed the app (it ends the loop, as a crash ends an Android app).</summary>
        public static Exception Crash { get; private set; }

        public static bool IsMainThread => Thread.CurrentThread == Thread;

        public static event Action Idle;

        /// <summary>Makes the calling thread the main thread.</summary>
        public static void Attach()
        {
            Thread = Thread.CurrentThread;
            quit = false;
            Crash = null;
            SynchronizationContext.SetSynchronizationContext(new Context());
        }

        public static void Post(Action action) => queue.Add(action);

        /// <summary>Runs the queue on the main thread until Quit or a crash.</summary>
        public static void Run()
        {
            while (!quit)
            {
                if (queue.TryTake(out var action, 50))
                {
                    try { action(); }
                    catch (Exception e)
                    {
                        Crash = e;
                        Log.Print("crash: " + e);
                        quit = true;
                    }
                }
                if (queue.Count == 0 && !quit)
                    Idle?.Invoke();
            }
        }

        public static void Quit()
        {
            quit = true;
            queue.Add(() => { });
        }

        /// <summary>Runs a function on the main thread and waits for its result (for a caller on another thread).</summary>
        public static T Invoke<T>(Func<T> func)
        {
            if (IsMainThread)
                return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public static void Invoke(Action action) => Invoke(() => { action(); return 0; });

        /// <summary>Repeats the callback on the main thread every interval while it returns true.</summary>
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else if (timers.TryRemove(timer, out bool _))
                    timer.Dispose();
            }), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            timers[timer] = true;
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
