/*
 * Checks UploadManager with fake jobs. A run should resolve true after running the queued jobs one
 * at a time, in the order they were added, and each job's status events should be relayed through
 * OnJobStatusChanged together with their error codes. Cancel should resolve the run false, end the
 * running job as cancelled and start no job that is still queued. TestUploadJob reports through
 * Report and exposes Started and Finished, so a test can wait on a job's progress.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pribevel.Sync;
using Pribevel.Telemetry;
using Xunit;

namespace Pribevel.Tests.Sync
{
    public class UploadManagerTests
    {
        public UploadManagerTests()
        {
            // This is set before each test, since xUnit builds a new instance for every test.
            TelemetryLogger.Instance = new DoNothingTelemetry();
        }

        [Fact]
        public async Task RunsJobsOneAtATimeAndRelaysTheirStatusesAndErrors()
        {
            using var manager = new UploadManager();
            var reported = new ConcurrentQueue<(IUploadJob, UploadingStatus, UploadingError)>();
            manager.OnJobStatusChanged += (job, status) => reported.Enqueue((job, status.Status, status.ErrorCode));
            // running counts the jobs currently inside their work, and mostAtOnce records its
            // peak; the 50 ms delay keeps each job busy long enough that any overlap would raise
            // the peak to 2.
            int running = 0, mostAtOnce = 0;
            Func<CancellationToken, Task> work = async ct =>
            {
                var now = Interlocked.Increment(ref running);
                mostAtOnce = Math.Max(mostAtOnce, now);
                await Task.Delay(50);
                Interlocked.Decrement(ref running);
            };
            var first = new TestUploadJob(work);
            // The second job does the same timed work and then throws, so it counts toward the
            // overlap check and is then reported as Error with UploadFailed.
            var second = new TestUploadJob(async ct => { await work(ct); throw new InvalidOperationException(); });
            manager.Add(first);
            manager.Add(second);

            Assert.True(await manager.UploadAsync());

            Assert.Equal(1, mostAtOnce);
            // This exact order, with first completing before second starts uploading, shows that
            // the jobs ran one after another in the order they were added.
            Assert.Equal(new[]
            {
                (first, UploadingStatus.Uploading, UploadingError.None),
                (first, UploadingStatus.Completed, UploadingError.None),
                (second, UploadingStatus.Uploading, UploadingError.None),
                (second, UploadingStatus.Error, UploadingError.UploadFailed),
            }, reported.Select(r => ((TestUploadJob)r.Item1, r.Item2, r.Item3)));
            // Status keeps the last reported value, so the failed job is left in Error.
            Assert.Equal(UploadingStatus.Error, second.Status);
        }

        [Fact]
        public async Task CancelEndsTheRunTheRunningJobReportsCancelledAndQueuedJobsDoNotStart()
        {
            using var manager = new UploadManager();
            var reported = new ConcurrentQueue<(IUploadJob, UploadingStatus, UploadingError)>();
            manager.OnJobStatusChanged += (job, status) => reported.Enqueue((job, status.Status, status.ErrorCode));
            var waiting = new TestUploadJob(ct => Task.Delay(Timeout.Infinite, ct));
            var queued = new TestUploadJob(ct => Task.CompletedTask);
            manager.Add(waiting);
            manager.Add(queued);

            var run = manager.UploadAsync();
            // Waiting for Started ensures Cancel reaches the job while it sits in its infinite
            // delay.
            await waiting.Started.Task;
            manager.Cancel();

            Assert.False(await run);
            await waiting.Finished.Task;
            // After the cancelled job finishes, this pause gives the queued job time to start and
            // report if the manager were going to run it, so its absence from the reports below
            // carries weight.
            await Task.Delay(100);
            // The last report belongs to the cancelled job: the delay threw an
            // OperationCanceledException on the cancelled token, which RunAsync maps to Error with
            // Cancelled.
            Assert.Equal((UploadingStatus.Error, UploadingError.Cancelled), (reported.Last().Item2, reported.Last().Item3));
            Assert.DoesNotContain(reported, r => r.Item1 == queued);
            Assert.False(manager.IsRunning);
        }

        /// <summary>
        /// Reports as the store's upload jobs do.
        /// </summary>
        sealed class TestUploadJob : IUploadJob
        {
            readonly Func<CancellationToken, Task> _work;

            public TestUploadJob(Func<CancellationToken, Task> work)
            {
                _work = work;
            }

            public Guid Id { get; } = Guid.NewGuid();
            public Guid ReferenceId { get; } = Guid.NewGuid();
            public UploadingStatus Status { get; private set; }
            public TaskCompletionSource<bool> Started { get; } = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            public TaskCompletionSource<bool> Finished { get; } = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            public event UploadJobStatusChanged OnJobStatusChanged;

            public async Task RunAsync(CancellationToken cancellationToken)
            {
                Report(UploadingStatus.Uploading, UploadingError.None);
                Started.SetResult(true);
                try
                {
                    await _work(cancellationToken);
                    Report(UploadingStatus.Completed, UploadingError.None);
                }
                catch (OperationCanceledException)
                {
                    Report(UploadingStatus.Error, UploadingError.Cancelled);
                }
                catch (Exception)
                {
                    Report(UploadingStatus.Error, UploadingError.UploadFailed);
                }
                Finished.SetResult(true);
            }

            void Report(UploadingStatus status, UploadingError error)
            {
                // Status is set before the event fires, so a handler that reads the job already
                // sees the new value.
                Status = status;
                OnJobStatusChanged?.Invoke(this, new UploadJobStatus { Status = status, ErrorCode = error });
            }
        }
    }
}
