namespace TransferService.Application.Interfaces.Application.Trackers;

/// <summary>
/// Creates the necessary progress trackers for tracking things like upload and download progress
/// </summary>
public interface IProgressTrackerFactory
{
    /// <summary>
    /// Creates an instance of <see cref="IFileProgressTracker"/> that tracks progress within a file transfer
    /// </summary>
    /// <param name="fileIndex"></param>
    /// <param name="fileSizeInKilobytes"></param>
    /// <returns></returns>
    IFileProgressTracker CreateFileProgressTracker(int fileIndex, decimal fileSizeInKilobytes);

    /// <summary>
    /// Creates an instance of <see cref="IEventStatusProgressTracker"/> that tracks progress with the event status request
    /// </summary>
    /// <param name="totalFiles"></param>
    /// <param name="currentNumber"></param>
    /// <returns></returns>
    IEventStatusProgressTracker CreateEventStatusProgressTracker(int totalFiles, int currentNumber);

    /// <summary>
    /// Creates an instance of <see cref="IStateCaptureStatusProgressTracker"/> that tracks the progress during state capture statuses retrieval
    /// </summary>
    /// <param name="totalFiles"></param>
    /// <param name="currentNumber"></param>
    /// <returns></returns>
    IStateCaptureStatusProgressTracker CreateStateCaptureStatusProgressTracker(int totalFiles, int currentNumber);
}
