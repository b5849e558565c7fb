using TransferService.Application.Interfaces.Application.Trackers;
using TransferService.Application.Interfaces.Presentation.Status;

namespace TransferService.Application.Trackers;

/// <summary>
/// Turns each report of a file's bytes sent so far into its percentage and the bytes sent since
/// the previous report.
/// </summary>
public class FileProgressTracker : IFileProgressTracker
{
    private readonly IStatusTracker _statusTracker;
    private ulong _fileSizeInBytes;
    private ulong _previousTransferredBytes;

    public FileProgressTracker(IStatusTracker statusTracker)
    {
        _statusTracker = statusTracker;
    }

    public void SetFileIndex(int fileIndex, ulong fileSizeInBytes)
    {
        _fileSizeInBytes = fileSizeInBytes;
        _previousTransferredBytes = 0;
    }

    public void HandleHttpSendProgressEvent(int index, ulong transferredBytes)
    {
        var progress = _fileSizeInBytes == 0 ? 100 : (int)Math.Min(100, transferredBytes * 100 / _fileSizeInBytes);
        var latestBytesTransferred = (long)transferredBytes - (long)_previousTransferredBytes;
        _previousTransferredBytes = transferredBytes;
        _statusTracker.UpsertFileTransfer(index, progress, latestBytesTransferred, DateTime.Now);
    }
}
