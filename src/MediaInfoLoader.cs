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
        private static readonly LinkedList<Action> s_jobs = new LinkedList<Action>();
        private static Thread s_worker;

        public static void Initialize()
        {
            lock (s_jobs)
            {
                if (s_worker != null)
                    return;

                s_worker = new Thread(Run) { IsBackground = true, Name = nameof(MediaInfoLoader) };
                s_worker.Start();
            }
        }

        /// <summary>
        /// Drops the queued jobs and ends the worker after the job it runs now.
        /// </summary>
        public static void Shutdown()
        {
            lock (s_jobs)
            {
                s_jobs.Clear();
                s_worker = null;
                Monitor.PulseAll(s_jobs);
            }
        }

        public static void Enqueue(Action job)
        {
            lock (s_jobs)
            {
                s_jobs.AddLast(job);
                Monitor.PulseAll(s_jobs);
            }
        }

        /// <summary>
        /// Moves a queued job to the front; a job that isn't queued is ignored.
        /// </summary>
        public static void RaisePriority(Action job)
        {
            lock (s_jobs)
            {
                LinkedListNode<Action> node = s_jobs.Find(job);
                if (node != null)
                {
                    s_jobs.Remove(node);
                    s_jobs.AddFirst(node);
                }
            }
        }

        private static void Run()
        {
            while (true)
            {
                Action job;
                lock (s_jobs)
                {
                    while (s_worker == Thread.CurrentThread && s_jobs.Count == 0)
                        Monitor.Wait(s_jobs);
                    if (s_worker != Thread.CurrentThread)
                        return;
                    job = s_jobs.First.Value;
                    s_jobs.RemoveFirst();
                }
                job();
            }
        }
    }
}
