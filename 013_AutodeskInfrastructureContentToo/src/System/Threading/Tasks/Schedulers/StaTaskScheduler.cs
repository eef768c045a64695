/*
 * Runs tasks on a fixed pool of dedicated background threads, which are set to single-threaded
 * apartment by default. All threads consume one shared blocking queue, so queued tasks run in
 * arrival order on whichever thread is free. Disposing stops new work, lets the threads finish
 * what is already queued, and then waits for them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace System.Threading.Tasks.Schedulers
{
    public sealed class StaTaskScheduler : TaskScheduler, IDisposable
    {
        private BlockingCollection<Task> m_tasks;
        private readonly List<Thread> m__threads;
        private bool m_useSTA;

        public StaTaskScheduler(int numberOfThreads, bool useSingleThreadedApartment = true)
        {
            if (numberOfThreads < 1) { throw new ArgumentOutOfRangeException("concurrencyLevel"); }

            m_tasks = new BlockingCollection<Task>();
            m_useSTA = useSingleThreadedApartment;
            m__threads = Enumerable.Range(0, numberOfThreads).Select(i =>
            {
                var thread = new Thread(() =>
                {
                    // Blocks while the queue is empty, and ends only after CompleteAdding once the
                    // queue has drained.
                    foreach (var task in m_tasks.GetConsumingEnumerable())
                    {
                        TryExecuteTask(task);
                    }
                });
                // Background threads do not keep the process alive if Dispose is never called.
                thread.IsBackground = true;
                if (useSingleThreadedApartment)
                    thread.SetApartmentState(ApartmentState.STA);
                return thread;
            }).ToList();
            m__threads.ForEach(t => t.Start());
        }

        protected override void QueueTask(Task task)
        {
            m_tasks.Add(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return m_tasks.ToArray();
        }

        /// <summary>
        /// In STA mode, inlining is refused on non-STA threads, so apartment-bound work never runs
        /// on the wrong kind of thread.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return ((m_useSTA == false || Thread.CurrentThread.GetApartmentState() == ApartmentState.STA) &&
                    TryExecuteTask(task));
        }

        public override int MaximumConcurrencyLevel => m__threads.Count;

        /// <summary>
        /// Blocks until every queued task has run; a second call does nothing, because m_tasks is
        /// set to null.
        /// </summary>
        public void Dispose()
        {
            if (m_tasks != null)
            {
                m_tasks.CompleteAdding();

                foreach (var thread in m__threads)
                    thread.Join();

                m_tasks.Dispose();
                m_tasks = null;
            }
        }

    }
}
