using Pribevel.Telemetry;
using Pribevel.Utils;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace Pribevel.Sync
{
	/// <summary>
	/// Runs queued mirror jobs, up to MaxParallelTasks at once, and resolves the task from
	/// MirrorAsync once none remain active.
	/// </summary>
	public class MirrorManager : IMirrorManager, IDisposable, IProgressReporter
	{
		public event MirrorJobStatusChanged OnJobStatusChanged;
		public event EventHandler<ProgressEvent> OnProgressChanged;

		/// <summary>
		/// True only while a posted job has not finished; jobs still waiting in the queue do not
		/// count.
		/// </summary>
		public bool IsRunning => _activeJobs.Count > 0;

		const int MaxParallelTasks = 10;

		readonly object _lock = new object();
		readonly ConcurrentQueue<IMirrorJob> _queue = new ConcurrentQueue<IMirrorJob>();
		readonly ConcurrentDictionary<Guid, IMirrorJob> _activeJobs = new ConcurrentDictionary<Guid, IMirrorJob>();

		ActionBlock<IMirrorJob> _downloadWorker;
		CancellationTokenSource _cancellationSource;

		TaskCompletionSource<bool> _taskCompletionSource;

		bool _disposedValue = false;
		bool _wasStopped = false;

		public MirrorManager()
		{
			Initialize();
		}

		void Initialize()
		{
			_cancellationSource = new CancellationTokenSource();

			_downloadWorker = new ActionBlock<IMirrorJob>(
				RunJob,
				new ExecutionDataflowBlockOptions
				{
					MaxDegreeOfParallelism = MaxParallelTasks,
					CancellationToken = _cancellationSource.Token
				});

		}

		/// <summary>
		/// A job's exception is logged and swallowed, so one failing job never faults the run; the
		/// finally block removes it from the active set either way so IsRunning can fall to false.
		/// </summary>
		async Task RunJob(IMirrorJob job)
		{
			// Jobs with no bytes are automatically completed when status message changed completed is invoked, so call event 
			// and run (it will immediately complete)
			job.OnJobStatusChanged += StatusChanged;

			try
			{
				await job.RunAsync(_cancellationSource.Token);
			}
			catch (Exception e)
			{
				TelemetryLogger.Instance.LogException(e);
			}
			finally
			{
				_activeJobs.TryRemove(job.Id, out var _);
				job.OnJobStatusChanged -= StatusChanged;
			}

			// if we didnt stop, after job is complete, see if were done
			if (!IsRunning)
				MirrorCompleted();
		}

		void MirrorCompleted(bool jobsProcessed = true)
		{
			lock (_lock)
			{
				// Both the last finishing job and Cancel reach here; the flag under the lock lets
				// SetComplete run once per run, since SetResult throws on a second call. A
				// cancelled run completes with false.
				if (!_wasStopped)
				{
					_wasStopped = true;
					_activeJobs.Clear(); // clear any
					SetComplete(jobsProcessed);
				}
			}
		}

		void StatusChanged(IMirrorJob job, IMirrorJobStatus status)
		{
			OnJobStatusChanged?.Invoke(job, status);
		}

		public Task<bool> MirrorAsync()
		{
			ThrowIfDisposed();

			if (IsRunning)
				throw new InvalidOperationException("Mirror manager is running");

			// setup
			_taskCompletionSource = new TaskCompletionSource<bool>();

			// setup progress
			OnProgressChanged?.Invoke(this, new ProgressEvent(0));

			// With nothing queued the task resolves at once with false; true means jobs were
			// started.
			if (_queue.IsEmpty)
			{
				_wasStopped = true;
				SetComplete(false);
			}
			else
			{
				try
				{
					_wasStopped = false;
					while (_queue.TryDequeue(out var job))
					{
						// make sure its not already in there
						_activeJobs.GetOrAdd(job.Id, job);
					}

					// post only once every job is in the active set
					foreach (var job in _activeJobs.Values)
						_downloadWorker.Post(job);
				}
				catch (Exception e)
				{
					_taskCompletionSource.SetException(e);
				}
			}

			return _taskCompletionSource.Task;
		}

		public void Add(IMirrorJob job)
		{
			ThrowIfDisposed();

			if (job == null || job.Id == default(Guid))
				throw new ArgumentNullException(nameof(job));

			_queue.Enqueue(job);
		}

		public void Cancel()
		{
			ThrowIfDisposed();

			_cancellationSource.Cancel();
			MirrorCompleted(false);

			// A cancelled ActionBlock accepts no more jobs, so a fresh token source and block are
			// built for the next MirrorAsync.
			Initialize();
		}

		void SetComplete(bool jobsProcessed)
		{
			_taskCompletionSource?.SetResult(jobsProcessed);

			// send progress completed
			OnProgressChanged?.Invoke(this, ProgressEvent.Completed());

		}

		void ThrowIfDisposed()
		{
			if (_disposedValue)
				throw new ObjectDisposedException(nameof(MirrorManager));
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				if (disposing)
				{
					_activeJobs.Clear();

					_downloadWorker.Complete();

					_cancellationSource?.Cancel();

					if (_taskCompletionSource != null && !_taskCompletionSource.Task.IsCompleted)
						_taskCompletionSource?.SetCanceled();
				}

				_disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
