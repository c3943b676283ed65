/*
 * Delegates for capture operation start, results and finish, and for cancelling all operations.
 */
namespace Pribevel.Cameras.Capture;

public delegate void CaptureOperationCancelledHandler();

public delegate void CaptureOperationFinishedHandler(ICaptureOperation operation);

public delegate void CaptureOperationResultsHandler(ICaptureOperation operation, CaptureOperationResults results);

public delegate void CaptureOperationStartedHandler(ICaptureOperation operation);
