// Stand-in for Android's main looper: the one main (UI) thread of the simulated device. It runs
// posted and delayed actions in order, and is the SynchronizationContext of that thread, so an
// await started there continues there (as on Android).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace StandIn
{
    public sealed class MainLooper
    {
        private readonly object m_lock = new object();
        private readonly PriorityQueue<Action, (long due, long seq)> m_queue = new PriorityQueue<Action, (long, long)>();
        private readonly Stopwatch m_clock = Stopwatch.StartNew();
        private long m_seq;
        private bool m_quit;

        /// <summary>Receives what an action posted to the main thread throws.</summary>
        internal Action<Exception> UnhandledException;

        public MainLooper()
        {
            Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        /// <summary>The device's main thread.</summary>
        public Thread Thread { get; }

        public bool IsCurrent => Thread.CurrentThread == Thread;

        public void Post(Action action)
        {
            PostDelayed(action, TimeSpan.Zero);
        }

        public void PostDelayed(Action action, TimeSpan delay)
        {
            lock (m_lock)
            {
                long due = m_clock.ElapsedMilliseconds + Math.Max(0, (long)delay.TotalMilliseconds);
                m_queue.Enqueue(action, (due, m_seq++));
                Monitor.PulseAll(m_lock);
            }
        }

        /// <summary>
        /// Runs the action on the main thread and waits for it; what it throws is thrown here.
        /// Throws TimeoutException when the main thread does not get to it in time.
        /// </summary>
        public void Run(Action action, int timeoutMilliseconds = Timeout.Infinite)
        {
            if (IsCurrent)
            {
                action();
                return;
            }
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                if (!done.Wait(timeoutMilliseconds))
                    throw new TimeoutException("the main thread is blocked");
            }
            error?.Throw();
        }

        public T Run<T>(Func<T> func, int timeoutMilliseconds = Timeout.Infinite)
        {
            T result = default(T);
            Run(() => { result = func(); }, timeoutMilliseconds);
            return result;
        }

        internal void Quit()
        {
            lock (m_lock)
            {
                m_quit = true;
                Monitor.PulseAll(m_lock);
            }
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
            for (; ; )
            {
                Action next;
                lock (m_lock)
                {
                    for (; ; )
                    {
                        if (m_quit)
                            return;
                        if (m_queue.TryPeek(out next, out var key))
                        {
                            long wait = key.due - m_clock.ElapsedMilliseconds;
                            if (wait <= 0)
                            {
                                m_queue.Dequeue();
                                break;
                            }
                            Monitor.Wait(m_lock, (int)Math.Min(wait, int.MaxValue));
                        }
                        else
                        {
                            Monitor.Wait(m_lock);
                        }
                    }
                }
                try
                {
                    next();
                }
                catch (Exception e)
                {
                    // What an action throws goes to UnhandledException and the loop then goes on
                    // to the next action; on Android, an exception left uncaught on the main
                    // looper ends the app's process instead.
                    UnhandledException?.Invoke(e);
                }
            }
        }

        private sealed class LooperContext : SynchronizationContext
        {
            private readonly MainLooper m_looper;

            public LooperContext(MainLooper looper)
            {
                m_looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                m_looper.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                m_looper.Run(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
