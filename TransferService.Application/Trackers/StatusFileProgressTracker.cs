using TransferService.Application.Interfaces.Application.Trackers;
using TransferService.Application.Interfaces.Presentation.Status;

namespace TransferService.Application.Trackers;

/// <summary>
/// Follows the download of an event's or a state capture's status file; the download is aborted
/// once the current drive is disconnected.
/// </summary>
public class StatusFileProgressTracker : IEventStatusProgressTracker, IStateCaptureStatusProgressTracker
{
    private readonly IStatusTracker _statusTracker;

    public StatusFileProgressTracker(IStatusTracker statusTracker)
    {
        _statusTracker = statusTracker;
    }

    public bool ProcessAborted => _statusTracker.CurrentUsbDrive.Disconnected;

    public void RefreshProgress(int maxAttempts, int currentAttempt) =>
        _statusTracker.RefreshStatusDownloadProgress(maxAttempts, currentAttempt);

    public void StartEventStatusFileRetrieval(int totalFiles, int currentNumber) =>
        _statusTracker.StartEventStatusFileRetrieval(totalFiles, currentNumber);

    public void StartStateCaptureStatusFileRetrieval(int totalFiles, int currentNumber) =>
        _statusTracker.StartStateCaptureStatusFileRetrieval(totalFiles, currentNumber);
}
