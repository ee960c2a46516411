/*
 * Tests AsyncJobQueue through Enqueue and Terminate. Jobs run in the order given and off the
 * test's thread. A throwing job does not stop the jobs after it, and a job added after Terminate
 * is not run.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Studio.Common.Jobs;
using Xunit;

namespace Program.Tests.Common
{
    public class AsyncJobQueueTests
    {
        /// <summary>
        /// Bounds each wait, so a queue that never runs a job fails the test instead of hanging it.
        /// </summary>
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        [Fact]
        public async Task RunsJobsInOrderOnItsWorkerAndGoesOnAfterAFailingJob()
        {
            var queue = new AsyncJobQueue();
            var seen = new ConcurrentQueue<int>();
            var threads = new ConcurrentBag<int>();
            // Keeps the test's continuation from running inline on the queue's worker when the
            // last job calls SetResult.
            var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

            queue.Enqueue(() => { threads.Add(Environment.CurrentManagedThreadId); seen.Enqueue(1); });
            queue.Enqueue(() => throw new InvalidOperationException("job fails"));
            queue.Enqueue(() => seen.Enqueue(2));
            queue.Enqueue(() => { seen.Enqueue(3); done.SetResult(); });

            await done.Task.WaitAsync(Timeout);
            Assert.Equal(new[] { 1, 2, 3 }, seen.ToArray());
            // Only the first job records its thread, and that id must differ from the test's own.
            Assert.DoesNotContain(Environment.CurrentManagedThreadId, threads);
        }

        [Fact]
        public async Task DropsAJobEnqueuedAfterTerminate()
        {
            var queue = new AsyncJobQueue();
            var last = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            var late = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

            queue.Enqueue(() => last.SetResult());
            queue.Terminate();
            queue.Enqueue(() => late.SetResult());

            await last.Task.WaitAsync(Timeout);
            // Had it been accepted, the late job would run right behind the last one on the single worker.
            var first = await Task.WhenAny(late.Task, Task.Delay(300));
            Assert.NotSame(late.Task, first);
        }
    }
}
