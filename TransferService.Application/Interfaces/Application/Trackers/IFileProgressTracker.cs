namespace TransferService.Application.Interfaces.Application.Trackers;

/// <summary>
/// Tracks the transfer progress of a given file
/// </summary>
public interface IFileProgressTracker
{
    /// <summary>
    /// Event handler to be attached to track HTTP send progress activity
    /// </summary>
    /// <param name="index">The current progress amount, sent to the server thus far</param>
    /// <param name="transferredBytes">Total amount of bytes expected to be sent</param>
    void HandleHttpSendProgressEvent(int index, ulong transferredBytes);

    /// <summary>
    /// Sets which file we are currently transferring and how big it is
    /// </summary>
    /// <param name="fileIndex">File index in the current list of files to be transferred</param>
    /// <param name="fileSizeInBytes">File size in bytes</param>
    void SetFileIndex(int fileIndex, ulong fileSizeInBytes);
}
