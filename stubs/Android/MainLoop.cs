// Part of the phone stand-in: Android's main (UI) thread. One thread runs posted work and due
// timers in order; as the SynchronizationContext it brings awaits back to itself, and it counts the
// async void methods still under way, so the phone can tell when the app is idle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Android.StandIn
{
    public sealed class MainLoop : SynchronizationContext
    {
        readonly object _lock = new object();
        readonly Queue<Action> _work = new Queue<Action>();
        readonly List<(DateTime Due, TimeSpan Interval, Func<bool> Tick)> _timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        readonly Action<Exception> _crashed;
        readonly Action _afterEach;
        int _operations;
        bool _running;
        bool _stopped;

        /// <summary>
        /// crashed gets what the app's code throws; afterEach runs after each piece of work.
        /// </summary>
        public MainLoop(Action<Exception> crashed, Action afterEach)
        {
            _crashed = crashed;
            _afterEach = afterEach;
            Thread = new Thread(Run) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        public Thread Thread { get; }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_lock)
            {
                _work.Enqueue(() => d(state));
                Monitor.PulseAll(_lock);
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { d(state); }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref _operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

        /// <summary>
        /// Runs tick after interval, and again after each interval while it returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> tick)
        {
            lock (_lock)
            {
                _timers.Add((DateTime.UtcNow + interval, interval, tick));
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// Nothing runs or is due; with countOperations, no async void method is under way either.
        /// </summary>
        public bool IsIdle(bool countOperations)
        {
            lock (_lock)
            {
                return !_running && _work.Count == 0 && !_timers.Any(t => t.Due <= DateTime.UtcNow)
                    && (!countOperations || Volatile.Read(ref _operations) == 0);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                _stopped = true;
                Monitor.PulseAll(_lock);
            }
            if (Thread.CurrentThread != Thread)
                Thread.Join(TimeSpan.FromSeconds(30));
        }

        void Run()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action next;
                lock (_lock)
                {
                    while (true)
                    {
                        if (_stopped)
                            return;
                        if (_work.Count > 0)
                        {
                            next = _work.Dequeue();
                            break;
                        }
                        var timer = _timers.OrderBy(t => t.Due).FirstOrDefault();
                        var now = DateTime.UtcNow;
                        if (timer.Tick != null && timer.Due <= now)
                        {
                            _timers.Remove(timer);
                            next = () =>
                            {
                                if (timer.Tick())
                                    StartTimer(timer.Interval, timer.Tick);
                            };
                            break;
                        }
                        Monitor.Wait(_lock, timer.Tick == null ? Timeout.Infinite : (int)Math.Ceiling((timer.Due - now).TotalMilliseconds));
                    }
                    _running = true;
                }
                try { next(); }
                catch (Exception e) { _crashed(e); }
                try { _afterEach(); }
                catch (Exception e) { _crashed(e); }
                lock (_lock)
                    _running = false;
            }
        }
    }
}
