namespace TransferService.Application.Interfaces.Application.Trackers;

/// <summary>
/// Represents the progress tracker for retrieving statuses for a set of events
/// </summary>
public interface IEventStatusProgressTracker
{
    /// <summary>
    /// Callers should check ProcessAborted between retries and stop retrieving once it is true.
    /// </summary>
    bool ProcessAborted { get; }

    void RefreshProgress(int maxAttempts, int currentAttempt);
    void StartEventStatusFileRetrieval(int totalFiles, int currentNumber);
}
