/*
 * Runs a sequence of camera capture and image-processing operations. It reacts to camera events by
 * collecting image results, stepping a depth window between passes and chaining operations
 * together. Initialise subscribes to the camera manager's trigger-result and sensor events and
 * stores a template imagery target. StartCaptureOperationAsync then runs an operation one output
 * target at a time: each trigger result removes matched targets and calls ContinueWork, which
 * either runs the next pass or finishes the operation. Processing operations transform the
 * collected results in place. ResumeCaptureOperationAsync posts completion actions and starts the
 * next chained operation. All of this runs on shared mutable working state guarded by three binary
 * semaphores.
 */
using Pribevel.Cameras.Actions;
using Pribevel.Imaging;
using Pribevel.Telemetry;
using Pribevel.Utils;
using Pribevel.Utils.Helpers;
using Pribevel.Utils.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Pribevel.Cameras.Capture
{
    /// <inheritdoc cref="ICapturePipeline" />
    public class CapturePipeline : ICapturePipeline
    {
        // Dependencies
        private ICameraManager _CameraManager = null;
        /// <summary>
        /// Receives the pre-operation and post-operation action calls for each operation's
        /// ActionTargets. It is only usable after Initialise.
        /// </summary>
        private ICameraActionManager _ActionManager = null;

        /// <summary>
        /// Gets the list of trigger operations.
        /// </summary>
        /// <value>
        /// The list of trigger operations.
        /// </value>
        public List<ICaptureTriggerOperation> Triggers => Operations?.Where((o) => o is ICaptureTriggerOperation)?.Select((o) => o as ICaptureTriggerOperation)?.ToList() ?? new List<ICaptureTriggerOperation>();

        /// <summary>
        /// Gets or sets the list of capture operations.
        /// </summary>
        /// <value>
        /// The List of capture operations.
        /// </value>
        public List<ICaptureOperation> Operations { get; set; } = new List<ICaptureOperation>();

        /// <summary>
        /// Gets the pipeline control settings.
        /// </summary>
        /// <value>
        /// The pipeline control settings.
        /// </value>
        public CapturePipelineControl Control { get; private set; } = new CapturePipelineControl();

        /// <summary>
        /// Template for the imagery target attached to every captured image. Initialise sets it to
        /// a clone of the caller's target, and every use clones it again so that per-image depth
        /// and type names never leak back into the template.
        /// </summary>
        private INamedImageryTarget _NextImageryTarget = null;
        /// <summary>
        /// Output targets still waiting for a result in the current pass. It is refilled from the
        /// operation only when empty, so targets left over after a partial result are kept for the
        /// next pass.
        /// </summary>
        private List<ICaptureOperationTarget> _WorkingTargets = new List<ICaptureOperationTarget>();
        /// <summary>
        /// Backing field for LastUsedInterval. Write through the property so that change
        /// notifications fire.
        /// </summary>
        private double? _LastUsedInterval = null;
        /// <summary>
        /// Operation currently in progress. Null means no operation is active, and the sensor and
        /// trigger-result handlers then ignore incoming events.
        /// </summary>
        private ICaptureOperation _WorkingOperation = null;
        /// <summary>
        /// Last operation that completed through ContinueWork. Cancellation falls back to its
        /// action targets when no operation is active.
        /// </summary>
        private ICaptureOperation _PreviousOperation = null;
        /// <summary>
        /// Number of completed passes of the working operation. IncrementDepths adds one per pass,
        /// CheckRepeat compares it against RepeatOperation, and it is reset when an operation
        /// starts, finishes or is cancelled.
        /// </summary>
        private int _WorkOperationCount = 0;
        /// <summary>
        /// Results accumulated for the working operation across all of its passes. Created lazily
        /// when the first result or failure arrives.
        /// </summary>
        private CaptureOperationResults _WorkingOperationResults = null;
        /// <summary>
        /// Holds the finished results when an operation's handling is not PassThrough, so that
        /// ResumeCaptureOperationAsync can still post them after the working results are cleared.
        /// </summary>
        private CaptureOperationResults _PreviousOperationResults = null;
        /// <summary>
        /// Depth window applied to the next captured images. Both ends are null until
        /// ConfigureDepths seeds them, and they are reset to null when an operation finishes or is
        /// cancelled.
        /// </summary>
        private double? _NextStartDepth = null;
        private double? _NextEndDepth = null;

        /// <summary>
        /// Serialises trigger-result callbacks so that overlapping camera events process one batch
        /// at a time.
        /// </summary>
        private readonly Semaphore _SemaphoreTriggerResult = new Semaphore(1, 1);
        /// <summary>
        /// Guards the body of DoCaptureOperationAsync. It is not re-entrant, so the body must
        /// release it before calling ContinueWork or CancelCaptureOperationsAsync, because both of
        /// those paths wait on it again.
        /// </summary>
        private readonly Semaphore _SemaphoreOperation = new Semaphore(1, 1);
        /// <summary>
        /// Guards ContinueWork so that only one pass-advance or cancellation runs at a time.
        /// CancelCaptureOperationsAsync takes it before the operation semaphore.
        /// </summary>
        private readonly Semaphore _SemaphoreContinue = new Semaphore(1, 1);

        // Settings
        private CapturePipelineSettings _Settings { get; set; } = null;

        /* Events */

        /// <summary>
        /// Gets or sets the last used interval, raising an event when it changes.
        /// </summary>
        public double? LastUsedInterval
        {
            // Example: Initialise with StartDepth 10 and EndDepth 20 gives 10. If either depth is
            // missing, the value is null.
            get { return _LastUsedInterval; }
            set
            {
                // The event fires only on a real change. Setting the same value, including null to
                // null, raises nothing.
                if (_LastUsedInterval != value)
                {
                    _LastUsedInterval = value;
                    // Handlers run synchronously on the setting thread, after the field has
                    // already been updated.
                    OnLastUsedIntervalChanged?.Invoke(value);
                }
            }
        }
        /// <inheritdoc cref="ICapturePipeline.OnCaptureOperationResults"/>
        public event CaptureOperationResultsHandler OnCaptureOperationResults;

        /// <inheritdoc cref="ICapturePipeline.OnCaptureOperationStarted"/>
        public event CaptureOperationStartedHandler OnCaptureOperationStarted;

        /// <inheritdoc cref="ICapturePipeline.OnCaptureOperationFinished"/>
        public event CaptureOperationFinishedHandler OnCaptureOperationFinished;

        /// <inheritdoc cref="ICapturePipeline.OnCaptureOperationsCancelled"/>
        public event CaptureOperationCancelledHandler OnCaptureOperationsCancelled;

        /// <inheritdoc cref="ICapturePipeline.OnLastUsedIntervalChanged"/>
        public event LastUsedIntervalChangedHandler OnLastUsedIntervalChanged;

        /// <inheritdoc cref="ICapturePipeline.Initialise(INamedImageryTarget, ICameraManager, ICameraActionManager, CapturePipelineSettings)"/>
        public void Initialise(INamedImageryTarget imageryTarget, ICameraManager cameraManager, ICameraActionManager actionManager, CapturePipelineSettings settings)
        {
            // Load Settings
            _Settings = settings;

            // Initialise Dependencies
            _CameraManager = cameraManager;
            // The camera manager must be non-null because it is dereferenced immediately below.
            // The settings are later handed unchanged to each processing operation's Execute.
            _ActionManager = actionManager;

            // Wire-Up the Capture Event Handler from the Camera Manager
            _CameraManager.OnCameraTriggerResult -= _CameraManager_OnCameraTriggerResult;
            // Removing before adding keeps exactly one subscription when Initialise is called more
            // than once. Without the removal, each trigger result would be handled once per call.
            _CameraManager.OnCameraTriggerResult += _CameraManager_OnCameraTriggerResult;

            // Wire-Up the Sensor Event Handler from the Camera Manager
            _CameraManager.OnCameraSensorEvent -= OnCameraSensorEvent;
            // The same unsubscribe-then-subscribe pattern applies here. Note that
            // DoCaptureOperationAsync also calls this handler directly to report a missing sensor.
            _CameraManager.OnCameraSensorEvent += OnCameraSensorEvent;

            // Configure the new Imagery Target
            _NextImageryTarget = imageryTarget.Clone();

            // Calculate the Last Used Internval
            LastUsedInterval = (imageryTarget.StartDepth != null && imageryTarget.EndDepth != null) ? Math.Abs((imageryTarget.EndDepth.Value - imageryTarget.StartDepth.Value)) : (double?)null;
        }

        /// <summary>
        /// Called whenever [camera sensor event].
        /// </summary>
        /// <param name="cameraSensorEvent">The camera sensor event.</param>
        private void OnCameraSensorEvent(CameraSensorEvent cameraSensorEvent)
        {
            // Every event is logged, whether or not an operation is active.
            LogCameraSensorEvent(cameraSensorEvent);

            // Delay to let the UI Update
            Thread.Sleep(35);

            // Only failures during an active operation change state. Every other event name, and
            // failures that arrive while nothing is running, are logged and otherwise ignored.
            if (_WorkingOperation != null && cameraSensorEvent.EventName == CameraSensorEventName.CaptureFailed)
            {
                // Set up the Results Object
                if(_WorkingOperationResults == null)
                {
                    // A failure can arrive before any image result, so the container may still
                    // need creating here.
                    _WorkingOperationResults = new CaptureOperationResults();
                }

                // Configure the depths
                ConfigureDepths();

                // Depths are seeded first so that the results carry the current window even when
                // the failure is the first thing recorded.
                _WorkingOperationResults.FailureEvents.Add(cameraSensorEvent);
                // A failure drops all remaining targets of the pass, not just the failing
                // sensor's. A copy is iterated because RemoveTargets mutates the list.
                RemoveTargets(_WorkingTargets.ToArray());
                // Results are published immediately, but this path does not call ContinueWork, so
                // the operation stays set as the working operation.
                OnCaptureOperationResults?.Invoke(_WorkingOperation, _WorkingOperationResults);
            }
        }

        /// <summary>
        /// Called whenever a camera trigger result is resolved
        /// </summary>
        /// <param name="imageCaptureResults">The list of results</param>
        private async void _CameraManager_OnCameraTriggerResult(List<CameraTriggerResult> imageCaptureResults)
        {
            // The handler is async void because it is an event callback. Exceptions from this body
            // are not returned to the raiser of the event.
            try
            {
                // Blocks the calling thread until any earlier batch, including its ContinueWork
                // chain, has finished.
                _SemaphoreTriggerResult.WaitOne();

                // Delay to let the UI Update
                Thread.Sleep(55);

                // If the Working Operation is not null
                if (_WorkingOperation != null)
                {
                    // If we have results
                    if ((imageCaptureResults?.Count ?? 0) > 0)
                    {
                        // Set up the Results Object
                        if (_WorkingOperationResults == null)
                        {
                            // Created on the first successful batch. Later batches and passes keep
                            // appending to the same object until the operation finishes.
                            _WorkingOperationResults = new CaptureOperationResults();
                        }

                        // Configure the depths
                        ConfigureDepths();

                        // Retrieve the Results
                        foreach (CameraTriggerResult cameraTriggerResult in imageCaptureResults)
                        {
                            // Delay to let the UI Update
                            Thread.Sleep(15);

                            // Matches the result back to the first working target whose default
                            // sensor has the same camera and sensor name. It is null when no
                            // target matches, for example after the target was already removed.
                            ICaptureOperationTarget captureTarget = _WorkingTargets.FirstOrDefault((x) => IsSensorForSensorSource(x.TargetSensorSource, cameraTriggerResult.Camera.Name, cameraTriggerResult.Sensor.Name));

                            // Each image gets its own copy of the template, stamped with the
                            // pipeline's imagery type name, the matched target's image type and
                            // the current depth window.
                            INamedImageryTarget nextImageryTarget = _NextImageryTarget.Clone();
                            nextImageryTarget.ImageryTypeTargetName = Control.ImageryTypeName;
                            // When no target matched, the image type name is null. A later
                            // processing operation that filters on image type then will not select
                            // this result.
                            nextImageryTarget.ImageTypeTargetName = captureTarget?.ImageTypeName ?? null;
                            nextImageryTarget.StartDepth = _NextStartDepth;
                            nextImageryTarget.EndDepth = _NextEndDepth;

                            // Pairs the raw sensor result with the target it satisfied and the
                            // imagery target it belongs to.
                            CaptureImageResult captureImageResult = new CaptureImageResult()
                            {
                                SensorResult = cameraTriggerResult,
                                CaptureTarget = captureTarget,
                                ImageryTarget = nextImageryTarget,
                            };

                            // Log the capture image result
                            LogCaptureImageResult(captureImageResult);

                            // Appended in the order the camera manager reported the results.
                            _WorkingOperationResults.Results.Add(captureImageResult);
                        }

                        // Remove camera triggers from the CurrentOpertion
                        RemoveTargets(_WorkingTargets.Where((x) => imageCaptureResults.Any((y) => IsSensorForSensorSource(x.TargetSensorSource, y.Camera.Name, y.Sensor.Name))).ToArray());

                        // Continue the Trigger Operation
                        await ContinueWork();
                    }
                }
            } finally
            {
                // Released in finally so that an exception while processing a batch does not block
                // every later callback.
                _SemaphoreTriggerResult.Release();
            }
        }

        /// <inheritdoc cref="ICapturePipeline.IsSensorForSensorSource(SensorSources, string, string)"/>
        public bool IsSensorForSensorSource(SensorSources sensorSource, string cameraName, string sensorName)
        {
            // Verify the Source
            IReadOnlyDictionary<SensorSources, ICameraSensor> sensors = _CameraManager.GetDefaultSensors();
            // Only sources that have a default sensor can match. An unknown source answers false
            // rather than throwing.
            if (sensors.ContainsKey(sensorSource))
            {
                ICameraSensor sensor = sensors[sensorSource];

                // The comparison uses string.Equals, which is ordinal and case-sensitive. A null
                // sensor in the map also gives false.
                return sensor != null && sensor.Camera.Name.Equals(cameraName) && sensor.Name.Equals(sensorName);
            }

            // Reached when the source has no entry in the camera manager's default-sensor map.
            return false;
        }

        /// <inheritdoc cref="ICapturePipeline.GetOperationSensorSources(ICaptureOperation)"/>
        public List<SensorSources> GetOperationSensorSources(ICaptureOperation currentOperation)
        {
            // Processing operations and null contribute no sensors, so they give an empty list.
            if(currentOperation == null || !(currentOperation is ICaptureTriggerOperation))
            {
                return new List<SensorSources>();
            }

            // Set the current trigger operation
            ICaptureTriggerOperation triggerOperation = currentOperation as ICaptureTriggerOperation;

            // Set the list of Sensor Sources
            List<SensorSources> operationSensorSources = new List<SensorSources>();

            // Add the distinct sensor sources for the current operation
            operationSensorSources.AddRange(triggerOperation.OutputTargets.Select((ct) => ct.TargetSensorSource).Distinct());

            // If the current operation has an ExecuteNextOperationUponCompletion flag
            if (currentOperation.Control.ExecuteNextOperationUponCompletion)
            {
                // Set the index to check
                int nextOperationIndex = Operations.FindIndex(o => o.Id == triggerOperation.Id);

                // Walks forward through the chain that begins at this operation. Example: [T1
                // chained, P1 chained, T2 not chained, T3] starting at T1 collects the sources of
                // T1 and T2, and stops at T2. P1 adds nothing because it is not a trigger
                // operation. If the Id is not found, FindIndex gives -1 and the walk starts at
                // index 0.
                while (nextOperationIndex + 1 < Operations.Count)
                {
                    // Increase the index
                    nextOperationIndex++;

                    // Break out if this operation is trigger operation
                    if (Operations[nextOperationIndex] is ICaptureTriggerOperation)
                    {
                        // Set the trigger operation
                        triggerOperation = Operations[nextOperationIndex] as ICaptureTriggerOperation;

                        // Add the distinct sensor sources for the current operation
                        operationSensorSources.AddRange(triggerOperation.OutputTargets.Select((ct) => ct.TargetSensorSource).Distinct());
                    }

                    // Break out if we are no longer working through process operations
                    if (!Operations[nextOperationIndex].Control.ExecuteNextOperationUponCompletion)
                    {
                        // The non-chained operation itself was already counted above, so it is the
                        // last one included. Sources are de-duplicated within each operation but
                        // not across operations.
                        break;
                    }
                }
            }

            return operationSensorSources;
        }

        /// <inheritdoc cref="ICapturePipeline.StartCaptureOperationAsync(ICaptureOperation)"/>
        public async Task StartCaptureOperationAsync(ICaptureOperation operation = null)
        {
            // Start the Operation
            await DoCaptureOperationAsync(operation, true);
        }

        /// <inheritdoc cref="ICapturePipeline.ResumeCaptureOperationAsync(ICaptureOperation)"/>
        public async Task ResumeCaptureOperationAsync(ICaptureOperation operation = null)
        {
            // With null the call does nothing. Otherwise it completes the given operation and may
            // start its successor.
            if (operation != null)
            {
                // Raised the capture operation finished event
                OnCaptureOperationFinished?.Invoke(operation);

                // If the current operation has specific results handling
                if (operation.Control.ResultsHandlingUponCompletion != CaptureOperationControl.ImageResultsHandlingOptions.PassThrough)
                {
                    // Post post operation results action
                    foreach (var target in operation.ActionTargets)
                    {
                        // When handling is not PassThrough, ContinueWork moved the finished
                        // results into the previous-results field and nulled the working field, so
                        // the previous results are the ones posted here.
                        await _ActionManager.PostAction(target, _PreviousOperationResults);
                    }
                }
                else
                {
                    // Post post operation results action
                    foreach (var target in operation.ActionTargets)
                    {
                        // PassThrough keeps the results in the working field, so later operations
                        // keep appending to the same container.
                        await _ActionManager.PostAction(target, _WorkingOperationResults);
                    }
                }

                // If there are any follow-upt capture operations
                if (operation?.Control?.ExecuteNextOperationUponCompletion == true)
                {
                    // Find the index of the current opration from the original list
                    int operationIndex = Operations.IndexOf(operation);

                    // If the operation was found and there is another operation
                    if (operationIndex >= 0 && (operationIndex + 1) < Operations.Count)
                    {
                        // Recursivly call this method
                        await StartCaptureOperationAsync(Operations[operationIndex + 1]);
                    }
                }
            }
        }

        /// <inheritdoc cref="ICapturePipeline.CancelCaptureOperationsAsync"/>
        public async Task CancelCaptureOperationsAsync()
        {
            // Cancellation resets everything regardless of the stage an operation has reached.
            try
            {
                // The continue semaphore is taken before the operation semaphore, so cancellation
                // waits for any in-flight pass advance and any operation body to finish.
                _SemaphoreContinue.WaitOne();
                // Holding both semaphores keeps state from changing while it is torn down.
                _SemaphoreOperation.WaitOne();

                // Post pre operation cancel action
                if (_WorkingOperation != null)
                {
                    // Post post operation results action
                    foreach (var target in _WorkingOperation.ActionTargets)
                    {
                        // The active operation's action targets receive whatever has been
                        // collected so far, which may be null.
                        await _ActionManager.PostAction(target, _WorkingOperationResults);
                    }
                }
                else if (_PreviousOperation != null)
                {
                    // Post post operation results action
                    foreach (var target in _PreviousOperation.ActionTargets)
                    {
                        // With no active operation, the last finished operation's targets are
                        // notified instead. The working results are passed, and these are null
                        // when that operation used non-PassThrough handling.
                        await _ActionManager.PostAction(target, _WorkingOperationResults);
                    }
                }

                // All working state is cleared, so a later start begins from an empty target list,
                // no results and an unseeded depth window.
                _WorkingOperation = null;
                _PreviousOperation = null;
                _WorkingTargets.Clear();
                _WorkingOperationResults = null;
                _PreviousOperationResults = null;
                _WorkOperationCount = 0;
                _NextStartDepth = null;
                _NextEndDepth = null;

                // Camera cleanup mirrors the end of ContinueWork. The full cleanup is skipped when
                // the pipeline waits on sensors.
                await _CameraManager.ReleaseCleanupCaptureAsync();

                if (Control.WaitOnSensors == false)
                {
                    await _CameraManager.CleanupCaptureAsync();
                }

                // Raised after state is reset, so handlers observe an idle pipeline.
                OnCaptureOperationsCancelled?.Invoke();
            }
            finally
            {
                // Both semaphores are released even if posting actions or camera cleanup throws.
                _SemaphoreContinue.Release();
                _SemaphoreOperation.Release();
            }
        }

        /// <summary>
        /// Does the capture operation.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="isStart">if set to <c>true</c> [is start].</param>
        private async Task DoCaptureOperationAsync(ICaptureOperation operation = null, bool isStart = false)
        {
            // These flags defer continuation and cancellation until after the operation semaphore
            // is released in finally.
            bool cancelOnCompletion = false;
            bool continueOnCompletion = false;

            try
            {
                // Serialises operation bodies. It is held through the pre-actions and the camera
                // preparation below.
                _SemaphoreOperation.WaitOne();

                // A null operation does nothing apart from taking and releasing the semaphore.
                if (operation != null)
                {
                    // Post pre operation action
                    foreach (var target in operation.ActionTargets)
                    {
                        // Pre-actions run on every pass, not only at start. The isStart flag lets
                        // the action manager tell a new sequence apart from a continuation.
                        await _ActionManager.PreAction(target, isStart);
                    }

                    // If this is a new work sequence
                    if (isStart)
                    {
                        // Raised the capture operation started event
                        OnCaptureOperationStarted?.Invoke(operation);

                        // Reset the work count to zero
                        _WorkOperationCount = 0;
                    }

                    // If the current capture operation is null
                    if (_WorkingOperation?.Id != operation.Id)
                    {
                        // Set the current operation
                        _WorkingOperation = operation;
                    }

                    // Each pass of a trigger operation fires exactly one sensor, the first
                    // remaining target. The following passes arrive through trigger results and
                    // ContinueWork until the target list empties.
                    if (operation is ICaptureTriggerOperation)
                    {
                        ICaptureTriggerOperation currentTriggerOperation = operation as ICaptureTriggerOperation;

                        // Refilled only when empty, so a partial pass keeps its unfinished targets
                        // instead of re-adding ones already captured.
                        if (_WorkingTargets.Count == 0)
                        {
                            // Add the current trigger operation output targets to the working targets
                            _WorkingTargets.AddRange(currentTriggerOperation.OutputTargets.ToArray());
                        }

                        // Order follows the operation's OutputTargets, so targets are captured one
                        // at a time in that order.
                        ICaptureOperationTarget captureTarget = _WorkingTargets.FirstOrDefault();

                        // If the trigger has one remaining targets
                        if (captureTarget != null)
                        {
                            // Cameras and Sensors to capture
                            CameraArray cameraArray = null;

                            // Get the Sensor Sources
                            IReadOnlyDictionary<SensorSources, ICameraSensor> sensors = _CameraManager.GetDefaultSensors();

                            // Verify the Source
                            if (sensors.ContainsKey(captureTarget.TargetSensorSource))
                            {
                                // The sensor for the target's source is resolved from the camera
                                // manager's current defaults on every pass.
                                ICameraSensor sensor = sensors[captureTarget.TargetSensorSource];

                                // If we have a sensor
                                if (sensor != null)
                                {
                                    // Set the Camera
                                    cameraArray = new CameraArray()
                                    {
                                        // Add the Cameras to the array
                                        Triggers = new List<ICameraTrigger>()
                                        {
                                            new CameraTrigger()
                                            {
                                                // A one-camera, one-sensor array, configured with
                                                // the settings of the target being captured.
                                                Camera = sensor.Camera,

                                                //Add the Sensor
                                                TargetSensors = new List<ICameraSensor>(new ICameraSensor[] { sensor }),

                                                // Set The Settings
                                                Settings = captureTarget.Settings,
                                            },
                                        },
                                    };

                                    // Prepare the Cameras to Capture
                                    await _CameraManager.PrepareCaptureAsync(cameraArray);

                                    //  If we are not to wait on the sensors
                                    if (Control.WaitOnSensors == false)
                                    {
                                        // Log the capture started event
                                        LogStartCapture(cameraArray, captureTarget);

                                        // Start the capture
                                        await _CameraManager.StartCaptureAsync();
                                    }
                                }
                            }

                            // If we don't have an array yet
                            if (cameraArray == null)
                            {
                                // No usable sensor was found. A CaptureFailed event is
                                // synthesised, with the camera and sensor names taken from the
                                // sensor definitions when the source is known, so that the failure
                                // path records it and publishes the results.
                                var sensorDefinitions = _CameraManager.GetDefaultSensorDefinitions();

                                // Verify the Source
                                if (sensorDefinitions.ContainsKey(captureTarget.TargetSensorSource))
                                {
                                    // Raise the event
                                    OnCameraSensorEvent(
                                        new CameraSensorEvent(
                                            CameraSensorEventName.CaptureFailed,
                                            sensorDefinitions[captureTarget.TargetSensorSource]?.CameraName,
                                            sensorDefinitions[captureTarget.TargetSensorSource]?.SensorName,
                                            null,
                                            CameraSensorStatus.NoSensors));
                                }
                                else
                                {
                                    // Raise the event
                                    OnCameraSensorEvent(
                                        new CameraSensorEvent(
                                            CameraSensorEventName.CaptureFailed,
                                            null,
                                            null,
                                            null,
                                            CameraSensorStatus.NoSensors));
                                }
                            }
                        }
                    }
                    else if (operation is ICaptureProcessingOperation)
                    {
                        // Processing operations work on results already collected in memory and
                        // fire no cameras. This requires that working results exist, which
                        // normally means an earlier pass in the chain produced images.
                        ICaptureProcessingOperation processingOperation = operation as ICaptureProcessingOperation;

                        // Example: inputs named "Depth" select every result whose CaptureTarget
                        // image type equals "depth" in any case. Results without a capture target
                        // never match.
                        if (_WorkingTargets.Count == 0)
                        {
                            // Add the current processing operation output targets to the working targets
                            _WorkingTargets.AddRange(processingOperation.OutputTargets.ToArray());
                        }

                        // Retrieve the image results of interest
                        List<CaptureImageResult> currentImageResults = _WorkingOperationResults.Results.Where((r) => processingOperation.InputTargets.Exists((it) => string.Equals(r.CaptureTarget?.ImageTypeName, it.ImageTypeName, StringComparison.InvariantCultureIgnoreCase))).ToList();

                        // Clear the current working targets
                        _WorkingTargets.Clear();

                        // Execute the current operation
                        List<CaptureImageResult> operationImageResults = processingOperation.Execute(currentImageResults, _Settings);

                        // Remove the working results if specified
                        if (!processingOperation.Control.AppendResultsAfterOperation)
                        {
                            // By default the consumed inputs are replaced by the outputs. With
                            // AppendResultsAfterOperation set, both are kept.
                            foreach (CaptureImageResult currentResult in currentImageResults)
                            {
                                // List.Remove removes the first equal entry, and the selected
                                // items are the same references as those in the list.
                                _WorkingOperationResults.Results.Remove(currentResult);
                            }
                        }

                        // If we have results
                        if (operationImageResults.Count > 0)
                        {
                            // Outputs are appended after the surviving results. A non-empty output
                            // moves the operation on through ContinueWork.
                            _WorkingOperationResults.Results.AddRange(operationImageResults);

                            // Continue the Process Operation
                            continueOnCompletion = true;
                        }
                        else
                        {
                            // Cancel the operations
                            cancelOnCompletion = true;
                        }
                    }
                }
            } finally
            {
                // Released before the follow-up calls, because ContinueWork can re-enter this
                // method and cancellation waits on this semaphore as well.
                _SemaphoreOperation.Release();

                if (continueOnCompletion)
                {
                    // Since the working targets were cleared above, this completes the processing
                    // operation, or repeats it if CheckRepeat allows.
                    await ContinueWork();
                }

                if(cancelOnCompletion)
                {
                    // An empty output aborts the whole sequence, and posts the current results to
                    // the operation's action targets.
                    await CancelCaptureOperationsAsync();
                }
            }
        }

        /// <summary>
        /// Removes the specified working targets.
        /// </summary>
        /// <param name="targetsToRemove">The targets to remove.</param>
        private void RemoveTargets(ICaptureOperationTarget[] targetsToRemove)
        {
            // Removes each target's first equal entry. Targets not present are ignored.
            foreach (ICaptureOperationTarget target in targetsToRemove)
            {
                _WorkingTargets.Remove(target);
            }
        }

        /// <summary>
        /// Continues the capture operation
        /// </summary>
        private async Task ContinueWork()
        {
            // Decides what happens after a pass: another target, a repeat of the operation, or
            // completion.
            try
            {
                // Held across the nested DoCaptureOperationAsync call, so pass advances never
                // interleave.
                _SemaphoreContinue.WaitOne();

                // If we have any remaining targets to work on
                if (_WorkingTargets.Count > 0)
                {
                    // Continue the work
                    await DoCaptureOperationAsync(_WorkingOperation);
                }
                else
                {
                    // Targets are exhausted, so the pass counts as complete and the depth window
                    // moves before the repeat check reads it.
                    IncrementDepths();

                    // On repeat, the working targets are refilled from the operation by
                    // DoCaptureOperationAsync, because the list is now empty.
                    if(CheckRepeat())
                    {
                        // Continue the work
                        await DoCaptureOperationAsync(_WorkingOperation);
                        // A repeat skips publishing. Results keep accumulating until the final
                        // pass.
                        return;
                    }

                    // Raise the operation results event
                    OnCaptureOperationResults?.Invoke(_WorkingOperation, _WorkingOperationResults);

                    // If the current operation specified punch through results
                    if (_WorkingOperation.Control.ResultsHandlingUponCompletion != CaptureOperationControl.ImageResultsHandlingOptions.PassThrough)
                    {
                        // Non-PassThrough handling parks the finished results so that the next
                        // operation starts with a fresh container. PassThrough keeps them for the
                        // next operation to append to.
                        _PreviousOperationResults = _WorkingOperationResults;
                        _WorkingOperationResults = null;
                    }

                    // Set the previous operation
                    _PreviousOperation = _WorkingOperation;

                    // Clear the working operation
                    _WorkingOperation = null;
                    // The pass count is reset for whichever operation runs next.
                    _WorkOperationCount = 0;

                    // Camera cleanup is the same as in cancellation, with the full cleanup skipped
                    // when waiting on sensors.
                    await _CameraManager.ReleaseCleanupCaptureAsync();

                    if (Control.WaitOnSensors == false)
                    {
                        await _CameraManager.CleanupCaptureAsync();
                    }

                    // Clearing the window makes the next operation seed it again from the
                    // template.
                    _NextStartDepth = null;
                    _NextEndDepth = null;
                }
            } finally
            {
                _SemaphoreContinue.Release();
            }
        }

        /// <summary>
        /// Seeds the depth window on the first result of an operation. Once both ends are set, the
        /// window is left alone so that IncrementDepths controls it.
        /// </summary>
        private void ConfigureDepths()
        {
            if (_NextStartDepth == null || _NextEndDepth == null)
            {
                // Without increments, the template depths are used as they are. Missing ends
                // default to 0 and 2.
                _NextStartDepth = _NextImageryTarget?.StartDepth ?? 0;
                _NextEndDepth = _NextImageryTarget?.EndDepth ?? 2;

                if (_WorkingOperation.Control.IncrementTargetInterval)
                {
                    // The interval length is made positive and defaults to 0.1 when the control
                    // gives none.
                    double intervalLength = Math.Abs(Convert.ToDouble(_WorkingOperation.Control?.DefaultTargetIntervalLength ?? 0.1M));

                    // Example: template 10 to 20 with a length of 0.5. Incrementing up gives the
                    // window 10 to 10.5.
                    if (_WorkingOperation.Control.IncrementDirection == CaptureOperationControl.IntervalIncrementDirection.IncrementUp)
                    {
                        _NextStartDepth = _NextImageryTarget?.StartDepth ?? 0;
                        _NextEndDepth = _NextStartDepth + intervalLength;
                    }
                    else
                    {
                        // Incrementing down anchors at the end instead. The same example gives
                        // 19.5 to 20. Without an EndDepth it gives -0.5 to 0.
                        _NextEndDepth = _NextImageryTarget?.EndDepth ?? 0;
                        _NextStartDepth = _NextEndDepth - intervalLength;
                    }
                }
            }
        }

        /// <summary>
        /// Called once per completed pass, before CheckRepeat. It always counts the pass, and moves
        /// the window only when intervals increment.
        /// </summary>
        private void IncrementDepths()
        {
            _WorkOperationCount++;

            // If we are to increment the interval
            if (_WorkingOperation.Control.IncrementTargetInterval)
            {
                // IncrementHelper.Next supplies the following window, using the same length and
                // direction as ConfigureDepths.
                if (_NextStartDepth != null && _NextEndDepth != null)
                {
                    // Calculate the next interval
                    NumberRange<double> nextRange = IncrementHelper.Next(new IncrementOptions<double>(_NextStartDepth.Value, _NextEndDepth.Value)
                    {
                        RequiredLength = Math.Abs(Convert.ToDouble(_WorkingOperation.Control?.DefaultTargetIntervalLength ?? 0.1M)),
                        Increment = (_WorkingOperation.Control.IncrementDirection == CaptureOperationControl.IntervalIncrementDirection.IncrementUp),
                    });

                    // Configure the next target depth(s)
                    _NextStartDepth = nextRange.Start;
                    // The new window is stamped onto images from the next pass.
                    _NextEndDepth = nextRange.End;
                }
                else
                {
                    // When the window was never seeded, it stays unset, and the repeat check then
                    // sees no interval to follow.
                    _NextStartDepth = null;
                    _NextEndDepth = null;
                }
            }
        }

        /// <summary>
        /// Repeating continues while either the repeat count or the depth interval asks for it.
        /// </summary>
        private bool CheckRepeat()
        {
            // Example: RepeatOperation 3 repeats after counts 1 and 2 and stops at 3, giving three
            // passes in total. A value of 0 or less disables count-based repeats.
            bool noReachedWorkThreshold = _WorkOperationCount < _WorkingOperation.Control.RepeatOperation && _WorkingOperation.Control.RepeatOperation > 0;

            bool inInterval = false;

            // Interval-based repeats apply only when the operation increments its target interval.
            if (_WorkingOperation.Control.IncrementTargetInterval)
            {
                if (_WorkingOperation.Control.IncrementDirection == CaptureOperationControl.IntervalIncrementDirection.IncrementUp)
                {
                    // Comparisons of nullable doubles are false when either side is null, so a
                    // missing template depth or an unset window never counts as inside the
                    // interval.
                    if (_NextEndDepth <= _NextImageryTarget.EndDepth)
                    {
                        inInterval = true;
                    }
                }
                else if (_WorkingOperation.Control.IncrementDirection == CaptureOperationControl.IntervalIncrementDirection.IncrementDown)
                {
                    // Going down, the pass repeats while the window's start has not passed below
                    // the template's StartDepth.
                    if (_NextStartDepth >= _NextImageryTarget.StartDepth)
                    {
                        inInterval = true;
                    }
                }
            }

            // Either condition is enough. An interval still in range repeats even after the count
            // is reached.
            if (noReachedWorkThreshold || inInterval)
            {
                return true;
            }

            return false;
        }

        /* Logging Methods*/
        private void LogCameraSensorEvent(CameraSensorEvent cameraSensorEvent)
        {
            // Failures are logged as errors and the listed lifecycle names as events. Any other
            // event name is not logged.
            switch (cameraSensorEvent.EventName)
            {
                case CameraSensorEventName.CaptureStarting:
                case CameraSensorEventName.CaptureStarted:
                case CameraSensorEventName.Capturing:
                case CameraSensorEventName.CaptureFinishing:
                case CameraSensorEventName.CaptureFinished:
                case CameraSensorEventName.CaptureCancelled:

                    // Each entry carries the working and previous operations as they are at the
                    // moment of logging.
                    LogEvent("CameraPipeline.SensorEvent", BuildLogData(cameraSensorEvent, _WorkingOperation, _PreviousOperation));
                    break;
                case CameraSensorEventName.CaptureFailed:

                    //Log as an error
                    LogError("CameraPipeline.SensorEvent", BuildLogData(cameraSensorEvent, _WorkingOperation, _PreviousOperation));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called once per captured image, before the image is added to the working results.
        /// </summary>
        private void LogCaptureImageResult(CaptureImageResult captureImageResult)
        {
            // Log the event
            LogEvent("CameraPipeline.ImageResult", BuildLogData(captureImageResult, _WorkingOperation, _PreviousOperation));
        }

        private void LogStartCapture(CameraArray array, ICaptureOperationTarget operationTarget)
        {
            // Builds the same per-image imagery target that results will carry, so the log shows
            // the window the capture was started for.
            INamedImageryTarget nextImageryTarget = _NextImageryTarget.Clone();
            nextImageryTarget.ImageryTypeTargetName = Control.ImageryTypeName;
            nextImageryTarget.ImageTypeTargetName = operationTarget?.ImageTypeName ?? null;
            nextImageryTarget.StartDepth = _NextStartDepth;
            nextImageryTarget.EndDepth = _NextEndDepth;

            // Log the event
            LogEvent("CameraPipeline.Capture.Started", BuildLogData(array, operationTarget, nextImageryTarget, _WorkingOperation, _PreviousOperation));
        }

        private void LogEvent(string name, Dictionary<string, string> properties)
        {
            // Nothing is logged when no telemetry instance exists.
            TelemetryLogger.Instance?.LogEvent(name, properties);
        }

        private void LogError(string error, Dictionary<string, string> properties)
        {
            // Same as LogEvent, but reported as an error.
            TelemetryLogger.Instance?.LogError(error, properties);
        }

        /// <summary>
        /// Builds the log data.
        /// </summary>
        /// <param name="currentOperation">The current operation.</param>
        /// <param name="previousOperation">The previous operation.</param>
        private Dictionary<string, string> BuildLogData(
            ICaptureOperation currentOperation = null,
            ICaptureOperation previousOperation = null)
        {
            // The base overload that the others extend. Each operation present is stored as a JSON
            // string of its summary dictionary.
            Dictionary<string, string> logData = new Dictionary<string, string>();

            if (currentOperation != null)
            {
                logData.AddIfNotExists("Current Capture Operation", JsonHelper.TrySerialize(this.BuildDictionaryCaptureOperation(currentOperation)));
            }

            if (previousOperation != null)
            {
                logData.AddIfNotExists("Previous Capture Operation", JsonHelper.TrySerialize(this.BuildDictionaryCaptureOperation(previousOperation)));
            }

            return logData;
        }

        private Dictionary<string, string> BuildLogData(
            CameraSensorEvent cameraSensorEvent,
            ICaptureOperation currentOperation = null,
            ICaptureOperation previousOperation = null)
        {
            // Starts from the operation entries and adds the sensor event's camera, sensors, time,
            // name and status.
            Dictionary<string, string> logData = this.BuildLogData(currentOperation, previousOperation);

            logData.AddIfNotExists("CameraName", cameraSensorEvent.CameraName);
            // Sensors are rendered as "name (type)" pairs joined with commas.
            logData.AddIfNotExists("CameraSensors", string.Join(", ", cameraSensorEvent.Sensors.Select((x) => x.Name + " (" + x.SensorType + ")")));
            logData.AddIfNotExists("TimeStamp", cameraSensorEvent.TimeStamp.ToString());
            logData.AddIfNotExists("EventName", cameraSensorEvent.EventName.ToString());
            logData.AddIfNotExists("Status", cameraSensorEvent.Status.ToString());

            return logData;
        }

        private Dictionary<string, string> BuildLogData(
            CaptureImageResult captureImageResult,
            ICaptureOperation currentOperation = null,
            ICaptureOperation previousOperation = null)
        {
            // Adds the fields of the sensor result and the targets. The null-conditional chain
            // lets missing parts yield null values instead of throwing.
            Dictionary<string, string> logData = this.BuildLogData(currentOperation, previousOperation);

            logData.AddIfNotExists("SensorResult.Camera", captureImageResult?.SensorResult?.Camera?.Name);
            logData.AddIfNotExists("SensorResult.Sensor", captureImageResult?.SensorResult?.Sensor?.Name);
            logData.AddIfNotExists("SensorResult.SensorType", captureImageResult?.SensorResult?.Sensor?.SensorType);
            logData.AddIfNotExists("SensorResult.Success", captureImageResult?.SensorResult?.Success.ToString());
            logData.AddIfNotExists("SensorResult.ImageCount", captureImageResult?.SensorResult?.Images?.Count().ToString());

            logData.AddIfNotExists("CaptureTarget", JsonHelper.TrySerialize(this.BuildDictionaryCaptureOperationTarget(captureImageResult?.CaptureTarget)));
            logData.AddIfNotExists("ImageryTarget", JsonHelper.TrySerialize(captureImageResult?.ImageryTarget));

            return logData;
        }

        private Dictionary<string, string> BuildLogData(
            CameraArray cameraArray,
            ICaptureOperationTarget operationTarget,
            INamedImageryTarget namedImageryTarget,
            ICaptureOperation currentOperation = null,
            ICaptureOperation previousOperation = null)
        {
            // Used for the capture-started log entry: the array fired, the target being captured
            // and the imagery target it is expected to fill.
            Dictionary<string, string> logData = this.BuildLogData(currentOperation, previousOperation);

            logData.AddIfNotExists("CameraArray", JsonHelper.TrySerialize(this.BuildDictionaryCameraArray(cameraArray)));
            logData.AddIfNotExists("OperationTarget", JsonHelper.TrySerialize(this.BuildDictionaryCaptureOperationTarget(operationTarget)));
            logData.AddIfNotExists("ImageryTarget", JsonHelper.TrySerialize(namedImageryTarget));

            return logData;
        }

        /// <summary>
        /// Summarises an operation as its Id key, its name, its output-target summaries and its
        /// serialized control settings.
        /// </summary>
        private Dictionary<string, string> BuildDictionaryCaptureOperation(ICaptureOperation operation)
        {
            Dictionary<string, string> logData = new Dictionary<string, string>();

            if (operation != null)
            {
                logData.AddIfNotExists("CaptureOperation.Id", operation.Id.ToKey());
                logData.AddIfNotExists("CaptureOperation.Name", operation.Name);

                // The projection is lazy and runs when TrySerialize enumerates it.
                var targetData = operation.OutputTargets.Select(t => this.BuildDictionaryCaptureOperationTarget(t));
                logData.AddIfNotExists("CaptureOperation.OutputTargets", JsonHelper.TrySerialize(targetData));

                logData.AddIfNotExists("CaptureOperation.Control", JsonHelper.TrySerialize(operation.Control));
            }

            return logData;
        }

        /// <summary>
        /// Only the image type name and the sensor source are kept. A null target gives an empty
        /// dictionary.
        /// </summary>
        private Dictionary<string, string> BuildDictionaryCaptureOperationTarget(ICaptureOperationTarget operationTarget)
        {
            Dictionary<string, string> targetData = new Dictionary<string, string>();

            if (operationTarget != null)
            {
                targetData.AddIfNotExists("CaptureOperationTarget.ImageTypeName", operationTarget.ImageTypeName);
                targetData.AddIfNotExists("CaptureOperationTarget.TargetSensorSource", operationTarget.TargetSensorSource.ToString());
            }

            return targetData;
        }

        /// <summary>
        /// Summarises each trigger in the array. A null array gives an empty dictionary.
        /// </summary>
        private Dictionary<string, string> BuildDictionaryCameraArray(CameraArray cameraArray)
        {
            Dictionary<string, string> cameraArrayData = new Dictionary<string, string>();

            if (cameraArray != null)
            {
                var triggerData = cameraArray.Triggers.Select(t => this.BuildDictionaryCameraTrigger(t));

                cameraArrayData.AddIfNotExists("CameraArray.Triggers", JsonHelper.TrySerialize(triggerData));
            }

            return cameraArrayData;
        }

        /// <summary>
        /// Records the trigger's camera name and its target sensors.
        /// </summary>
        private Dictionary<string, string> BuildDictionaryCameraTrigger(ICameraTrigger trigger)
        {
            Dictionary<string, string> triggerData = new Dictionary<string, string>();

            if (trigger != null)
            {
                triggerData.AddIfNotExists("CameraTrigger.Camera", trigger.Camera?.Name);

                var targetSensorData = trigger.TargetSensors.Select(s => this.BuildDictionaryCameraSensor(s));
                triggerData.AddIfNotExists("CameraTrigger.TargetSensors", JsonHelper.TrySerialize(targetSensorData));
            }

            return triggerData;
        }

        /// <summary>
        /// Records the sensor's camera name, its own name and its type.
        /// </summary>
        private Dictionary<string, string> BuildDictionaryCameraSensor(ICameraSensor sensor)
        {
            Dictionary<string, string> sensorData = new Dictionary<string, string>();

            if (sensor != null)
            {
                sensorData.AddIfNotExists("CameraSensor.Camera", sensor.Camera?.Name);
                sensorData.AddIfNotExists("CameraSensor.Name", sensor.Name);
                sensorData.AddIfNotExists("CameraSensor.SensorType", sensor.SensorType);
            }

            return sensorData;
        }
    }
}
