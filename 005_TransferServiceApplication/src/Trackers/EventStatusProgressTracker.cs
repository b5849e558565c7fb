using TransferService.Application.Interfaces.Application.Trackers;
using TransferService.Application.Interfaces.Presentation.Status;

namespace TransferService.Application.Trackers;

public class EventStatusProgressTracker : IEventStatusProgressTracker
{
    private readonly IStatusTracker _statusTracker;

    public EventStatusProgressTracker(IStatusTracker statusTracker)
    {
        _statusTracker = statusTracker;
    }

    public bool ProcessAborted => _statusTracker.CurrentUsbDrive?.Disconnected ?? false;

    public void RefreshProgress(int maxAttempts, int currentAttempt) =>
        _statusTracker.RefreshStatusDownloadProgress(maxAttempts, currentAttempt);

    public void StartEventStatusFileRetrieval(int totalFiles, int currentNumber) =>
        _statusTracker.StartEventStatusFileRetrieval(totalFiles, currentNumber);
}
