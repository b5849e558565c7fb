using TransferService.Application.Interfaces.Application.Trackers;
using TransferService.Application.Interfaces.Presentation.Status;

namespace TransferService.Application.Trackers;

/// <summary>
/// Makes the trackers that turn a transfer's progress into the status shown to the UI.
/// </summary>
public class ProgressTrackerFactory : IProgressTrackerFactory
{
    private readonly IStatusTracker _statusTracker;

    public ProgressTrackerFactory(IStatusTracker statusTracker)
    {
        _statusTracker = statusTracker;
    }

    public IFileProgressTracker CreateFileProgressTracker(int fileIndex, decimal fileSizeInKilobytes)
    {
        var tracker = new FileProgressTracker(_statusTracker);
        // A kilobyte is taken as 1024 bytes and the cast drops any fraction: 1.5 gives 1536 bytes
        // and 0.0005 gives 0.
        tracker.SetFileIndex(fileIndex, (ulong)(fileSizeInKilobytes * 1024m));
        return tracker;
    }

    /// <summary>
    /// Both status trackers are the same class; they differ only in which retrieval they start on
    /// the status tracker.
    /// </summary>
    public IEventStatusProgressTracker CreateEventStatusProgressTracker(int totalFiles, int currentNumber)
    {
        var tracker = new StatusFileProgressTracker(_statusTracker);
        tracker.StartEventStatusFileRetrieval(totalFiles, currentNumber);
        return tracker;
    }

    public IStateCaptureStatusProgressTracker CreateStateCaptureStatusProgressTracker(int totalFiles, int currentNumber)
    {
        var tracker = new StatusFileProgressTracker(_statusTracker);
        tracker.StartStateCaptureStatusFileRetrieval(totalFiles, currentNumber);
        return tracker;
    }
}
