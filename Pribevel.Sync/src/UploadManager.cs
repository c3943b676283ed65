using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Pribevel.Telemetry;
using Pribevel.Utils;

namespace Pribevel.Sync
{
	/// <summary>
	/// No MaxDegreeOfParallelism is set on the ActionBlock, so it keeps its default of one upload
	/// at a time.
	/// </summary>
	public class UploadManager : IUploadManager, IDisposable, IProgressReporter
	{
		// events
		public event UploadJobStatusChanged OnJobStatusChanged;
		public event EventHandler<ProgressEvent> OnProgressChanged;

		public bool IsRunning => _activeJobs.Count > 0;

		// members
		readonly object _lock = new object();
		readonly ConcurrentQueue<IUploadJob> _queue = new ConcurrentQueue<IUploadJob>();
		readonly ConcurrentDictionary<Guid, IUploadJob> _activeJobs = new ConcurrentDictionary<Guid, IUploadJob>();

		// parallel
		ActionBlock<IUploadJob> _uploadWorker;
		CancellationTokenSource _activeJobsCancellationSource;

		// local vars
		TaskCompletionSource<bool> _taskCompletionSource;

		// disposing
		bool _disposedValue = false;
		bool _wasStopped = false;

		public UploadManager()
		{
			Initialize();
		}

		void Initialize()
		{
			_activeJobsCancellationSource = new CancellationTokenSource();

			// setup upload worker
			_uploadWorker = new ActionBlock<IUploadJob>(RunJob,
					   new ExecutionDataflowBlockOptions
					   {
						   CancellationToken = _activeJobsCancellationSource.Token
					   });
		}

		/// <summary>
		/// Failures are only logged, so the run still resolves with true; the finally block always
		/// drops the job from the active set so IsRunning can reach false.
		/// </summary>
		async Task RunJob(IUploadJob job)
		{
			// Jobs with no bytes are automatically completed when status message changed completed is invoked, so call event 
			// and run (it will immediately complete)
			job.OnJobStatusChanged += StatusChanged;

			try
			{
				await job.RunAsync(_activeJobsCancellationSource.Token);

			}
			catch (Exception e)
			{
				LogError(e);
			}
			finally
			{
				_activeJobs.TryRemove(job.Id, out var _);
				job.OnJobStatusChanged -= StatusChanged;
			}

			// if we didnt stop, after job is complete, see if were done
			if (!IsRunning)
				UploadCompleted();
		}

		void StatusChanged(IUploadJob job, IUploadJobStatus status)
		{
			OnJobStatusChanged?.Invoke(job, status);
		}

		// modality

		public Task<bool> UploadAsync()
		{
			ThrowIfDisposed();

			if (IsRunning)
				throw new InvalidOperationException("Upload manager is running");

			// setup
			_taskCompletionSource = new TaskCompletionSource<bool>();

			// setup progress
			OnProgressChanged?.Invoke(this, new ProgressEvent(0));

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
					var jobs = new List<IUploadJob>();
					while (_queue.TryDequeue(out var job))
					{
						// make sure its not already in there
						_activeJobs.GetOrAdd(job.Id, job);
						jobs.Add(job);
					}

					// post only once every job is in the active set
					foreach (var job in jobs)
						_uploadWorker.Post(job);
				}
				catch (Exception e)
				{
					_taskCompletionSource.SetException(e);
				}
			}

			return _taskCompletionSource.Task;
		}

		public void Add(IUploadJob job)
		{
			ThrowIfDisposed();

			// An empty Guid is refused because Id is the key of the active set.
			if (job == null || job.Id == default(Guid))
				throw new ArgumentNullException(nameof(job));

			_queue.Enqueue(job);
		}

		public void Cancel()
		{
			ThrowIfDisposed();

			_activeJobsCancellationSource.Cancel();
			// Completion (false) is forced here rather than waiting for jobs to observe the token;
			// jobs that finish later find _wasStopped set and change nothing.
			UploadCompleted(false);

			// The cancelled block rejects further posts, so a new token source and block are
			// created for the next UploadAsync.
			Initialize();
		}

		void ThrowIfDisposed()
		{
			if (_disposedValue)
				throw new ObjectDisposedException(nameof(UploadManager));
		}

		void UploadCompleted(bool jobsProcessed = true)
		{
			// this could be called by cancel token causing 2
			lock (_lock)
			{
				// Guards SetResult, which throws on a second call, so only the first caller
				// completes the run and raises the completed progress event.
				if (!_wasStopped)
				{
					_wasStopped = true;
					_activeJobs.Clear(); // clear any
					SetComplete(jobsProcessed);       // Set task complete
				}
			}
		}

		void SetComplete(bool jobsProcessed)
		{
			// sever task for awaiting thread
			_taskCompletionSource?.SetResult(jobsProcessed);

			// send progress completed
			OnProgressChanged?.Invoke(this, ProgressEvent.Completed());
		}

		void LogError(Exception ex)
		{
			TelemetryLogger.Instance?.LogException(ex, new Dictionary<string, string>
			{
				{ "source", "Pribevel.Store.Uploading.StoreUploadManager" }
			});
		}

		// IDisposable

		protected virtual void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				if (disposing)
				{
					// dataflow
					_activeJobs.Clear();

					_uploadWorker.Complete();
					_activeJobsCancellationSource?.Cancel();

					// A caller still awaiting UploadAsync sees the task cancelled rather than left
					// pending.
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
