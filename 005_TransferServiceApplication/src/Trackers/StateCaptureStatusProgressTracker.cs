using TransferService.Application.Interfaces.Application.Trackers;
using TransferService.Application.Interfaces.Presentation.Status;

namespace TransferService.Application.Trackers;

public class StateCaptureStatusProgressTracker : IStateCaptureStatusProgressTracker
{
    private readonly IStatusTracker _statusTracker;

    public StateCaptureStatusProgressTracker(IStatusTracker statusTracker)
    {
        _statusTracker = statusTracker;
    }

    public bool ProcessAborted => _statusTracker.CurrentUsbDrive?.Disconnected ?? false;

    public void RefreshProgress(int maxAttempts, int currentAttempt) =>
        _statusTracker.RefreshStatusDownloadProgress(maxAttempts, currentAttempt);

    public void StartStateCaptureStatusFileRetrieval(int totalFiles, int currentNumber) =>
        _statusTracker.StartStateCaptureStatusFileRetrieval(totalFiles, currentNumber);
}
