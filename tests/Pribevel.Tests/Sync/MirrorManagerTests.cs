/*
 * Drives MirrorManager with fake jobs whose work is a delegate. The tests check that a run
 * resolves true once every queued job has ended, and that each job's status events reach the
 * manager's OnJobStatusChanged. They also check that an exception escaping a job does not fail the
 * run, and that Cancel resolves the run false while leaving the manager usable. Record gathers the
 * relayed statuses per job, and TestMirrorJob signals Started and Finished so a test can wait for
 * a job to reach a point before it acts or asserts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pribevel.Sync;
using Pribevel.Telemetry;
using Xunit;

namespace Pribevel.Tests.Sync
{
    public class MirrorManagerTests
    {
        public MirrorManagerTests()
        {
            // xUnit builds a new instance for each test, so each test installs DoNothingTelemetry
            // before any job runs; RunJob logs an escaping job's exception through
            // TelemetryLogger.Instance.
            TelemetryLogger.Instance = new DoNothingTelemetry();
        }

        [Fact]
        public async Task RunsQueuedJobsAndRelaysTheirStatusesAndErrors()
        {
            using var manager = new MirrorManager();
            var statuses = Record(manager);
            var done = new TestMirrorJob(ct => Task.CompletedTask);
            // The lambda throws when it is called instead of returning a faulted task, but that
            // call sits inside RunAsync's try, so the job still reports Failed with this message.
            var failed = new TestMirrorJob(ct => throw new InvalidOperationException("no reply"));
            // A null work makes RunAsync throw before its first report, so the exception reaches
            // RunJob, which logs it and moves on; the run still resolves true and this job never
            // gets a Record entry.
            var escaping = new TestMirrorJob(null);
            manager.Add(done);
            manager.Add(failed);
            manager.Add(escaping);

            Assert.True(await manager.MirrorAsync());

            Assert.Equal(new[] { MirrorStatus.Running, MirrorStatus.Completed }, statuses[done].Select(s => s.Status));
            var last = statuses[failed].Last();
            Assert.Equal((MirrorStatus.Failed, MirrorError.Exception, "no reply"), (last.Status, last.Error, last.Message));
            Assert.False(statuses.ContainsKey(escaping));
            Assert.False(manager.IsRunning);
        }

        [Fact]
        public async Task CancelEndsTheRunTheRunningJobReportsCancelledAndTheNextRunWorks()
        {
            using var manager = new MirrorManager();
            var statuses = Record(manager);
            var waiting = new TestMirrorJob(ct => Task.Delay(Timeout.Infinite, ct));
            manager.Add(waiting);

            var run = manager.MirrorAsync();
            // Cancel has to come after the job has entered its delay, so that the cancelled token
            // is what ends it.
            await waiting.Started.Task;
            manager.Cancel();

            // Cancel resolves the run false at once, while the running job is still winding down.
            Assert.False(await run);
            // Waiting on Finished makes sure the job's last status has been relayed before it is
            // read.
            await waiting.Finished.Task;
            Assert.Equal((MirrorStatus.Failed, MirrorError.Cancelled), (statuses[waiting].Last().Status, statuses[waiting].Last().Error));

            // This second run works because Cancel rebuilt the token source and the ActionBlock,
            // and MirrorAsync clears the stopped flag again.
            var next = new TestMirrorJob(ct => Task.CompletedTask);
            manager.Add(next);
            Assert.True(await manager.MirrorAsync());
            Assert.Equal(MirrorStatus.Completed, statuses[next].Last().Status);
        }

        [Fact]
        public async Task NothingQueuedResolvesFalse()
        {
            using var mirror = new MirrorManager();
            using var upload = new UploadManager();

            Assert.False(await mirror.MirrorAsync());
            Assert.False(await upload.UploadAsync());
        }

        static ConcurrentDictionary<IMirrorJob, List<IMirrorJobStatus>> Record(IMirrorManager manager)
        {
            var statuses = new ConcurrentDictionary<IMirrorJob, List<IMirrorJobStatus>>();
            // Jobs run in parallel, so events can arrive on several threads at once; the
            // dictionary is concurrent and each list is locked while it is appended to. A job gets
            // a key only on its first event.
            manager.OnJobStatusChanged += (job, status) =>
            {
                var list = statuses.GetOrAdd(job, _ => new List<IMirrorJobStatus>());
                lock (list) list.Add(status);
            };
            return statuses;
        }

        /// <summary>
        /// Reports as the store's mirror jobs do; a null work throws out of RunAsync itself.
        /// </summary>
        sealed class TestMirrorJob : IMirrorJob
        {
            readonly Func<CancellationToken, Task> _work;

            public TestMirrorJob(Func<CancellationToken, Task> work)
            {
                _work = work;
            }

            public Guid Id { get; } = Guid.NewGuid();
            /// <summary>
            /// RunContinuationsAsynchronously keeps a test's continuation from running inline
            /// inside SetResult on the job's own thread.
            /// </summary>
            public TaskCompletionSource<bool> Started { get; } = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            public TaskCompletionSource<bool> Finished { get; } = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            public event MirrorJobStatusChanged OnJobStatusChanged;

            public async Task RunAsync(CancellationToken cancellationToken)
            {
                if (_work == null)
                    throw new InvalidOperationException("job broke");
                OnJobStatusChanged?.Invoke(this, new MirrorJobStatus(MirrorStatus.Running));
                Started.SetResult(true);
                try
                {
                    await _work(cancellationToken);
                    OnJobStatusChanged?.Invoke(this, new MirrorJobStatus(MirrorStatus.Completed));
                }
                catch (OperationCanceledException)
                {
                    OnJobStatusChanged?.Invoke(this, new MirrorJobStatus(MirrorStatus.Failed) { Error = MirrorError.Cancelled });
                }
                catch (Exception e)
                {
                    OnJobStatusChanged?.Invoke(this, new MirrorJobStatus(MirrorStatus.Failed) { Error = MirrorError.Exception, Message = e.Message });
                }
                Finished.SetResult(true);
            }
        }
    }
}
