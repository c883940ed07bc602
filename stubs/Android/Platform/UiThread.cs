// Stand-in for the Android device's UI thread: one thread draining one queue, behind
// Device.BeginInvokeOnMainThread, timers and awaits.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace StandIn
{
    public sealed class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        /// <summary>Runs after each action that leaves the queue empty.</summary>
        public event Action Idle;

        /// <summary>Receives what an action throws; the device shows it instead of closing.</summary>
        public event Action<Exception> Crashed;

        public UiThread()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public void Post(Action action) => queue.Add(action);

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public void Invoke(Action action)
        {
            if (IsCurrent)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { action(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                throw error;
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                    if (queue.Count == 0)
                        Idle?.Invoke();
                }
                catch (Exception ex)
                {
                    Crashed?.Invoke(ex);
                }
            }
        }
    }
}
