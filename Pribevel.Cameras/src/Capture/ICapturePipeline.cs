using System.Collections.Generic;
using System.Threading.Tasks;
using Pribevel.Cameras.Actions;
using Pribevel.Imaging;
using Pribevel.Utils;

namespace Pribevel.Cameras.Capture;

/// <summary>
/// A capture pipeline has 1 or more trigger operations that must be run first in the defined sequence.
/// Subsequent upload operations can be carried out following a successful trigger pipeline run.
/// </summary>
public interface ICapturePipeline {
    /// <summary>
    /// Operations in the pipeline that are not limited to just trigger operations or upload operations.
    /// This has been added to support a one step capture and upload capability to enable high capture throughput.
    /// </summary>
    List<ICaptureOperation> Operations { get; set; }
    /// <summary>
    /// Triggers is read-only and separate from Operations, which is settable.
    /// </summary>
    List<ICaptureTriggerOperation> Triggers { get; }
    CapturePipelineControl Control { get; }
    /// <summary>
    /// Nullable, so it can hold no interval; changes to it are reported through
    /// OnLastUsedIntervalChanged.
    /// </summary>
    double? LastUsedInterval { get; set; }
    /// <summary>
    /// The imagery target, the managers and the settings are supplied together before any capture
    /// is started.
    /// </summary>
    void Initialise(INamedImageryTarget imageryTarget, ICameraManager cameraManager, ICameraActionManager actionManager, CapturePipelineSettings settings);
    Task StartCaptureOperationAsync(ICaptureOperation operation);
    /// <summary>
    /// Resume takes the same operation type as Start.
    /// </summary>
    Task ResumeCaptureOperationAsync(ICaptureOperation operation);
    Task CancelCaptureOperationsAsync();
    event CaptureOperationResultsHandler OnCaptureOperationResults;
    event CaptureOperationStartedHandler OnCaptureOperationStarted;
    event CaptureOperationFinishedHandler OnCaptureOperationFinished;
    event CaptureOperationCancelledHandler OnCaptureOperationsCancelled;
    event LastUsedIntervalChangedHandler OnLastUsedIntervalChanged;

    /// <summary>
    /// Returns the sensor sources that the operation's targets refer to.
    /// </summary>
    List<SensorSources> GetOperationSensorSources(ICaptureOperation operation);
}

public delegate void LastUsedIntervalChangedHandler(double? interval);
