namespace TransferService.Application.Interfaces.Application.Trackers;

/// <summary>
/// Represents the progress tracker for retrieving statuses for a set of state captures
/// </summary>
public interface IStateCaptureStatusProgressTracker
{
    /// <summary>
    /// Has the same contract as the event status tracker, but applies to state captures.
    /// </summary>
    bool ProcessAborted { get; }

    void RefreshProgress(int maxAttempts, int currentAttempt);
    void StartStateCaptureStatusFileRetrieval(int totalFiles, int currentNumber);
}
