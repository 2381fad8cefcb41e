// Stand-in for Android.OS (Mono.Android): Bundle, and the main thread's Looper: a queue of work
// that Handler posts and the host program runs on the thread that prepared it. That thread gets a
// SynchronizationContext that posts to it, so awaits there come back to the main thread as on Android.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public class Bundle
    {
    }

    public sealed class Looper
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        public static Looper MainLooper { get; private set; }

        public Thread Thread { get; private set; }

        /// <summary>Makes the calling thread the main thread.</summary>
        public static void PrepareMainLooper()
        {
            MainLooper = new Looper { Thread = Thread.CurrentThread };
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(MainLooper));
        }

        public bool IsCurrentThread => Thread.CurrentThread == Thread;

        public void Post(Action action) => _queue.Add(action);

        /// <summary>Runs the queued work until the queue stays empty for the given time; false if nothing ran.</summary>
        public bool RunPending(TimeSpan wait)
        {
            bool ran = false;
            while (_queue.TryTake(out var action, wait))
            {
                action();
                ran = true;
                wait = TimeSpan.Zero;
            }
            return ran;
        }

        private class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_looper.IsCurrentThread) d(state);
                else base.Send(d, state);
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
