// Stand-in machinery (no Android type): the one main-thread queue behind Activity.RunOnUiThread,
// View.Post, Handler.Post and the awaits of UI code. The host's main thread runs it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.Runtime
{
    internal static class MainLoop
    {
        private static readonly object Gate = new object();
        private static readonly List<(long Due, long Seq, Action Work)> Queue = new List<(long, long, Action)>();
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static long _seq;
        private static long _lastBusy;
        private static long _skipped;
        private static int _running;

        public static Thread Thread { get; private set; }

        public static bool IsMainThread => Thread == null || Thread.CurrentThread == Thread;

        /// <summary>Makes the calling thread the main thread and installs the UI synchronization context.</summary>
        public static void Attach()
        {
            Thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainSyncContext());
        }

        /// <summary>The device's clock in ms: real time plus the time skipped by SkipTo.</summary>
        public static long Now => Clock.ElapsedMilliseconds + Interlocked.Read(ref _skipped);

        /// <summary>When the next queued item falls due (null when the queue is empty).</summary>
        public static long? NextDue
        {
            get { lock (Gate) return Queue.Count > 0 ? Queue[0].Due : (long?)null; }
        }

        /// <summary>Moves the device's clock on to the given time (never back), so delayed items fall due.</summary>
        public static void SkipTo(long time)
        {
            lock (Gate)
            {
                var ahead = time - Now;
                if (ahead > 0) Interlocked.Add(ref _skipped, ahead);
                Monitor.PulseAll(Gate);
            }
        }

        public static void Post(Action work, long delayMs = 0)
        {
            lock (Gate)
            {
                var item = (Now + Math.Max(0, delayMs), ++_seq, work);
                var i = Queue.Count;
                while (i > 0 && (Queue[i - 1].Due > item.Item1)) i--;
                Queue.Insert(i, item);
                Monitor.PulseAll(Gate);
            }
        }

        /// <summary>Runs the work now when on the main thread, else queues it.</summary>
        public static void Run(Action work)
        {
            if (IsMainThread) work();
            else Post(work);
        }

        /// <summary>Runs one due item, waiting up to waitMs for one; false when none ran.</summary>
        public static bool RunOne(int waitMs)
        {
            Action work = null;
            lock (Gate)
            {
                var deadline = Now + waitMs;
                while (true)
                {
                    if (Queue.Count > 0 && Queue[0].Due <= Now)
                    {
                        work = Queue[0].Work;
                        Queue.RemoveAt(0);
                        Interlocked.Increment(ref _running);
                        break;
                    }
                    var wait = deadline - Now;
                    if (Queue.Count > 0) wait = Math.Min(wait, Queue[0].Due - Now);
                    if (wait <= 0 && Now >= deadline) return false;
                    Monitor.Wait(Gate, (int)Math.Max(1, wait));
                }
            }
            try { work(); }
            catch (Exception e) { Crash(e); }
            finally
            {
                Interlocked.Decrement(ref _running);
                Interlocked.Exchange(ref _lastBusy, Now);
            }
            return true;
        }

        /// <summary>Runs every item that is due now (and those they post), at most maxMs long.</summary>
        public static void Drain(int maxMs = 5000)
        {
            var end = Now + maxMs;
            while (Now < end && RunOne(0)) { }
        }

        /// <summary>True when nothing is due or running and nothing ran for quietMs.</summary>
        public static bool IsIdle(int quietMs)
        {
            lock (Gate)
            {
                if (Queue.Count > 0 && Queue[0].Due <= Now) return false;
            }
            return Volatile.Read(ref _running) == 0 && Now - Interlocked.Read(ref _lastBusy) >= quietMs;
        }

        public static void Crash(Exception e)
        {
            if (e is System.Reflection.TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            Device.Out($"crash: {e.GetType().Name}: {e.Message}");
            Console.Error.WriteLine("Unhandled exception on the main thread: " + e);
            AndroidEnvironment.Raise(e);
        }

        private sealed class MainSyncContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    MainLoop.Post(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
                    done.Wait();
                    if (error != null) throw error;
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
