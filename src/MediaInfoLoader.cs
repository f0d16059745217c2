using System;
using System.Collections.Generic;
using System.Threading;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    /// <summary>
    /// One background worker that runs the queued media info jobs in order; a raised job runs before
    /// the others.
    /// </summary>
    public static class MediaInfoLoader
    {
        private static readonly LinkedList<Action> S_Jobs = new LinkedList<Action>();
        private static Thread S_Worker;

        public static void Initialize()
        {
            lock (S_Jobs)
            {
                if (S_Worker != null)
                    return;

                S_Worker = new Thread(Run) { IsBackground = true, Name = nameof(MediaInfoLoader) };
                S_Worker.Start();
            }
        }

        /// <summary>
        /// Drops the queued jobs and ends the worker after the job it runs now.
        /// </summary>
        public static void Shutdown()
        {
            lock (S_Jobs)
            {
                S_Jobs.Clear();
                S_Worker = null;
                Monitor.PulseAll(S_Jobs);
            }
        }

        public static void Enqueue(Action job)
        {
            lock (S_Jobs)
            {
                S_Jobs.AddLast(job);
                Monitor.PulseAll(S_Jobs);
            }
        }

        /// <summary>
        /// Moves a queued job to the front; a job that isn't queued is ignored.
        /// </summary>
        public static void RaisePriority(Action job)
        {
            lock (S_Jobs)
            {
                LinkedListNode<Action> node = S_Jobs.Find(job);
                if (node != null)
                {
                    S_Jobs.Remove(node);
                    S_Jobs.AddFirst(node);
                }
            }
        }

        private static void Run()
        {
            while (true)
            {
                Action job;
                lock (S_Jobs)
                {
                    while (S_Worker == Thread.CurrentThread && S_Jobs.Count == 0)
                        Monitor.Wait(S_Jobs);
                    if (S_Worker != Thread.CurrentThread)
                        return;
                    job = S_Jobs.First.Value;
                    S_Jobs.RemoveFirst();
                }
                job();
            }
        }
    }
}
