/*
 * Provides an awaitable auto-reset event. Each Set releases the oldest pending WaitAsync task, or,
 * when nothing is waiting, stores one signal that the next WaitAsync consumes at once. Repeated
 * Sets with no waiters collapse into a single stored signal.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CydaRio
{
    public class AsyncAutoResetEvent
    {
        private static readonly Task s_completed = Task.FromResult(true);
        private readonly Queue<TaskCompletionSource<bool>> m_waits = new Queue<TaskCompletionSource<bool>>();
        private bool m_signaled;

        public Task WaitAsync()
        {
            lock (m_waits)
            {
                if (m_signaled)
                {
                    m_signaled = false;
                    return s_completed;
                }
                else
                {
                    var tcs = new TaskCompletionSource<bool>();
                    m_waits.Enqueue(tcs);
                    return tcs.Task;
                }
            }

        }

        public void Set()
        {
            TaskCompletionSource<bool> toRelease = null;

            lock (m_waits)
            {
                if (m_waits.Count > 0)
                {
                    toRelease = m_waits.Dequeue();
                }
                else if (!m_signaled)
                {
                    m_signaled = true;
                }
            }

            if (toRelease is object)
            {
                // Completed outside the lock, so continuations that run synchronously on SetResult
                // do not execute while m_waits is locked.
                toRelease.SetResult(true);
            }

        }
    }
}
