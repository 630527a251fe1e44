using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuaveRix.Extensions.Async
{
    /// <summary>
    /// Each Set releases one waiter, or the next WaitAsync when none waits. Sets made while no one
    /// waits fold into one.
    /// </summary>
    public class AsyncAutoResetEvent
    {
        private readonly Queue<TaskCompletionSource<bool>> waiters = new();
        private bool signaled;

        public Task WaitAsync()
        {
            lock (waiters)
            {
                if (signaled)
                {
                    signaled = false;
                    return Task.CompletedTask;
                }

                // Continuations run on the thread pool, not inside the caller of Set.
                var waiter = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                waiters.Enqueue(waiter);
                return waiter.Task;
            }
        }

        public void Set()
        {
            TaskCompletionSource<bool> waiter = null;
            lock (waiters)
            {
                if (waiters.Count > 0)
                {
                    waiter = waiters.Dequeue();
                }
                else
                {
                    signaled = true;
                }
            }

            waiter?.SetResult(true);
        }
    }
}
