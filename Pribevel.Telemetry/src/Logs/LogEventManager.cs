/*
 * Keeps two local logs, general messages and upload records, as in-memory lists mirrored to
 * JSON-lines files under LogDirectory. Queued work runs on one ActionBlock worker, one action at a
 * time, so loads, adds and file appends happen in the order they were posted. Initialize sets the
 * directory and loads both files, keeping the newest 5000 entries of each; adds then append one
 * line per entry and raise an event. Failures are not thrown to callers: they become general
 * messages added without queuing, and a file that can't be read is cleared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Threading.Tasks.Dataflow;

namespace Pribevel.Telemetry.Logs
{
    public class LogEventManager : ILogEventManager
    {
        #region Fields

        /// <summary>
        /// Applied only when Initialize loads a file; the lists are not trimmed as entries are
        /// added during a session.
        /// </summary>
        private static readonly int MaxLogSize = 5000;

        /// <summary>
        /// An ActionBlock with default options runs one action at a time, which keeps list changes
        /// and file writes serial.
        /// </summary>
        private readonly ActionBlock<Action> _worker;

        #endregion

        #region Properties

        public string LogDirectory { get; private set; }

        /// <summary>
        /// Recomputed from LogDirectory on each access, so file operations depend on Initialize
        /// having set it.
        /// </summary>
        private string LogPathGeneral => Path.Combine(LogDirectory, "log_general.log");

        private string LogPathUpload => Path.Combine(LogDirectory, "log_upload.log");

        #endregion

        #region Events
        
        public event LogEventGeneralEventHandler LogEventGeneral;
        public event LogEventUploadEventHandler LogEventUpload;

        #endregion

        #region ILogEventManager Implementation

        public List<LogEventGeneral> LogEventsGeneral { get; private set; } = new List<LogEventGeneral>();

        public List<LogEventUpload> LogEventsUpload { get; private set; } = new List<LogEventUpload>();

        public LogEventManager()
        {
            _worker = new ActionBlock<Action>(action => action());
        }

        public async Task Initialize(string logDirectory)
        {
            try
            {
                LogDirectory = logDirectory;
                if (File.Exists(LogPathGeneral))
                {
                    // The lambda is async and returns a Task, so T is Task. Enqueue waits on
                    // .Result inside the worker, so awaiting here returns only after the file has
                    // been read and the list replaced.
                    await Enqueue(async () =>
                    {
                        try
                        {
                            using (StreamReader sr = new StreamReader(LogPathGeneral))
                            {
                                var logText = await sr.ReadToEndAsync();
                                var newEventsGeneral = new List<LogEventGeneral>();
                                // One JSON object per line, matching the WriteLine output of
                                // SaveLogGeneral; blank lines are skipped and null results are
                                // dropped.
                                foreach (var eventStr in logText.Split('\n'))
                                {
                                    if (!string.IsNullOrWhiteSpace(eventStr))
                                    {
                                        var logEvent = JsonConvert.DeserializeObject<LogEventGeneral>(eventStr);
                                        if (logEvent != null)
                                        {
                                            newEventsGeneral.Add(logEvent);
                                        }
                                    }
                                }
                                // The loaded list replaces the current one; entries already in
                                // memory are not merged in.
                                LogEventsGeneral = newEventsGeneral;
                            }
                            if (LogEventsGeneral.Count > MaxLogSize)
                            {
                                // Example: 5200 loaded entries gives GetRange(200, 5000), the
                                // newest 5000, and the file is rewritten to match.
                                LogEventsGeneral = LogEventsGeneral.GetRange(LogEventsGeneral.Count - MaxLogSize, MaxLogSize);
                                SaveLogGeneral();
                            }
                        }
                        catch
                        {
                            // Any read or parse failure, such as one malformed line, empties the
                            // list and deletes the file.
                            ClearGeneralLogs();
                        }
                        return Task.CompletedTask;
                    });
                }
            }
            finally
            {
                // Ensures a non-null list whatever happened in the try, so later adds and clears
                // have a list to work on.
                if (LogEventsGeneral == null)
                {
                    LogEventsGeneral = new List<LogEventGeneral>();
                }
            }

            try
            {
                // Loaded only after the general log's load has finished, with the same parsing,
                // trimming and failure handling.
                if (File.Exists(LogPathUpload))
                {
                    await Enqueue(async () =>
                    {
                        try
                        {
                            using (StreamReader sr = new StreamReader(LogPathUpload))
                            {
                                var logText = await sr.ReadToEndAsync();
                                var newEventsUpload = new List<LogEventUpload>();
                                foreach (var eventStr in logText.Split('\n'))
                                {
                                    if (!string.IsNullOrWhiteSpace(eventStr))
                                    {
                                        var logEvent = JsonConvert.DeserializeObject<LogEventUpload>(eventStr);
                                        if (logEvent != null)
                                        {
                                            newEventsUpload.Add(logEvent);
                                        }
                                    }
                                }
                                LogEventsUpload = newEventsUpload;
                            }
                            if (LogEventsUpload.Count > MaxLogSize)
                            {
                                LogEventsUpload = LogEventsUpload.GetRange(LogEventsUpload.Count - MaxLogSize, MaxLogSize);
                                SaveLogUpload();
                            }
                        }
                        catch
                        {
                            ClearUploadLogs();
                        }
                        return Task.CompletedTask;
                    });
                }
            }
            finally
            {
                if (LogEventsUpload == null)
                {
                    LogEventsUpload = new List<LogEventUpload>();
                }
            }
        }

        /// <summary>
        /// Reports failure as false instead of throwing; the clear methods ignore the result.
        /// </summary>
        private static bool TryDeleteLogFile(string filename)
        {
            try
            {
                File.Delete(filename);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Wraps func in an action posted to the worker and exposes its result through a
        /// TaskCompletionSource. Reading innerTask.Result blocks the worker until the inner task
        /// completes, so even async work stays serial. If func throws or its task faults, the
        /// returned task faults and the message is logged unqueued; because .Result wraps failures
        /// in an AggregateException, that message is the aggregate's, not the inner exception's.
        /// </summary>
        private Task<T> Enqueue<T>(Func<Task<T>> func)
        {
            var tcs = new TaskCompletionSource<T>();
            _worker.Post(() =>
            {
                try
                {
                    var innerTask = func();
                    tcs.SetResult(innerTask.Result);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                    this.AddLogEventGeneral(ex.Message, false);
                }
            });
            return tcs.Task;
        }

        public void AddLogEventGeneral(string message, bool queue = true)
        {
            // Queued adds run on the worker, raise the event and append to the file. Unqueued adds
            // happen on the caller's thread with no file write; every error path here uses them,
            // so reporting a failure never queues another write.
            if (queue)
            {
                Enqueue(() =>
                {
                    try
                    {
                        var newLogEvent = new LogEventGeneral
                        {
                            Message = message
                        };
                        if (LogEventsGeneral == null)
                        {
                            LogEventsGeneral = new List<LogEventGeneral>();
                        }
                        LogEventsGeneral.Add(newLogEvent);

                        // Handlers run on the worker thread; if one throws, the entry stays in the
                        // list but is not saved, and the exception message is added as another
                        // entry.
                        this.LogEventGeneral?.Invoke(this, new LogEventGeneralEventArgs(newLogEvent));
                        SaveLogGeneral(newLogEvent);
                    }
                    catch (Exception ex)
                    {
                        AddLogEventGeneral(ex.Message, false);
                    }
                    return Task.FromResult(true);
                });
            }
            else
            {
                // Unqueued entries live only in memory unless a full rewrite by SaveLogGeneral
                // picks them up, and that rewrite happens only when loading trims the log.
                var newLogEvent = new LogEventGeneral
                {
                    Message = message
                };
                if (LogEventsGeneral == null)
                {
                    LogEventsGeneral = new List<LogEventGeneral>();
                }
                LogEventsGeneral.Add(newLogEvent);
                this.LogEventGeneral?.Invoke(this, new LogEventGeneralEventArgs(newLogEvent));
            }
        }

        public void AddLogEventUpload(Guid snapshotId, string collection, double? startDepth, double? endDepth, string imageryType, string imageType, string uploadStatus, string errorStatus)
        {

            // Upload records are always queued; unlike general messages, they have no unqueued
            // path.
            Enqueue(() =>
            {
                try
                {
                    var newLogEvent = new LogEventUpload
                    {
                        SnapshotId = snapshotId,
                        Collection = collection,
                        StartDepth = startDepth,
                        EndDepth = endDepth,
                        ImageryType = imageryType,
                        ImageType = imageType,
                        UploadStatus = uploadStatus,
                        ErrorStatus = errorStatus
                    };
                    if (LogEventsUpload == null)
                    {
                        LogEventsUpload = new List<LogEventUpload>();
                    }
                    LogEventsUpload.Add(newLogEvent);

                    this.LogEventUpload?.Invoke(this, new LogEventUploadEventArgs(newLogEvent));
                    // Appends only the new record; the whole file is rewritten only when
                    // Initialize trims it.
                    SaveLogUpload(newLogEvent);
                }
                catch (Exception ex)
                {
                    AddLogEventGeneral(ex.Message, false);
                }
                return Task.FromResult(true);
            });
        }

        /// <summary>
        /// With no argument the file is truncated and rewritten from the whole list; with an entry,
        /// only that line is appended. Only I/O and invalid-operation errors are caught here;
        /// others propagate to the caller, which for queued adds is their own catch.
        /// </summary>
        private void SaveLogGeneral(LogEventGeneral e = null)
        {
            try
            {
                if (e == null)
                {
                    using (StreamWriter sw = new StreamWriter(LogPathGeneral, false))
                    {
                        string json = JsonConvert.SerializeObject(LogEventsGeneral);
                        foreach (var logEvent in LogEventsGeneral)
                        {
                            var logEventJson = JsonConvert.SerializeObject(logEvent);
                            sw.WriteLine(logEventJson);
                        }
                    }
                }
                else
                {
                    using (StreamWriter sw = new StreamWriter(LogPathGeneral, true))
                    {
                        var logEventJson = JsonConvert.SerializeObject(e);
                        sw.WriteLine(logEventJson);
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                AddLogEventGeneral(ex.Message, false);
            }
            catch (IOException ex)
            {
                AddLogEventGeneral(ex.Message, false);
            }
        }

        /// <summary>
        /// Same as SaveLogGeneral, for the upload file.
        /// </summary>
        private void SaveLogUpload(LogEventUpload e = null)
        {
            try
            {
                if (e == null)
                {
                    using (StreamWriter sw = new StreamWriter(LogPathUpload, false))
                    {
                        string json = JsonConvert.SerializeObject(LogEventsUpload);
                        foreach(var logEvent in LogEventsUpload)
                        {
                            var logEventJson = JsonConvert.SerializeObject(logEvent);
                            sw.WriteLine(logEventJson);
                        }
                    }
                }
                else
                {
                    using (StreamWriter sw = new StreamWriter(LogPathUpload, true))
                    {
                        var logEventJson = JsonConvert.SerializeObject(e);
                        sw.WriteLine(logEventJson);
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                AddLogEventGeneral(ex.Message, false);
            }
            catch (IOException ex)
            {
                AddLogEventGeneral(ex.Message, false);
            }
        }

        /// <summary>
        /// Runs directly on the caller's thread, not through the worker; a failed delete is
        /// ignored, which leaves the old file to be loaded again by the next Initialize.
        /// </summary>
        public void ClearGeneralLogs()
        {
            LogEventsGeneral.Clear();
            TryDeleteLogFile(LogPathGeneral);
        }

        public void ClearUploadLogs()
        {
            LogEventsUpload.Clear();
            TryDeleteLogFile(LogPathUpload);
        }

        #endregion
    }
}
