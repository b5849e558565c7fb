using TransferService.Application.Interfaces.Application.Trackers;
using TransferService.Application.Interfaces.Presentation.Status;

namespace TransferService.Application.Trackers;

/// <summary>
/// Shows a firmware package's download and its copy onto the drive as one progress bar: a
/// download-and-transfer process gives each half of the bar, a transfer-only process the whole
/// bar to the copy.
/// </summary>
public class SeamlessUpgradeTracker : ISeamlessUpgradeTracker
{
    private readonly IStatusTracker _statusTracker;
    private ulong _fileSize;
    private bool _withDownload;
    private ulong _downloadedBytes;
    private ulong _transferredBytes;

    public SeamlessUpgradeTracker(IStatusTracker statusTracker)
    {
        _statusTracker = statusTracker;
    }

    public void StartProcessWithOnlyTransfer(ulong fileSize) => Start(fileSize, withDownload: false);

    public void StartProcessWithDownloadAndTransfer(ulong fileSize) => Start(fileSize, withDownload: true);

    public void HandleHttpSendProgressEvent(ulong bytesTransferred)
    {
        _downloadedBytes = bytesTransferred;
        RefreshProgress();
    }

    public void HandleUsbTransferProgressEvent(ulong bytesTransferred)
    {
        _transferredBytes = bytesTransferred;
        RefreshProgress();
    }

    /// <summary>
    /// Sets the bar to 100 whatever the last byte counts gave.
    /// </summary>
    public void CompleteFirmwareTransfer() => _statusTracker.AssignProgressBar(100);

    public void CompleteFirmwareDownload() => _statusTracker.CompleteFirmwareDownload();

    private void Start(ulong fileSize, bool withDownload)
    {
        _fileSize = fileSize;
        _withDownload = withDownload;
        _downloadedBytes = 0;
        _transferredBytes = 0;
        _statusTracker.AssignProgressBar(0);
    }

    private void RefreshProgress()
    {
        var transferPercentage = Percentage(_transferredBytes);
        // Each half uses its own last report, so the two kinds of event may arrive in any order.
        // Example: download at 80% and copy at 20% show 50%.
        _statusTracker.AssignProgressBar(_withDownload ? (Percentage(_downloadedBytes) + transferPercentage) / 2 : transferPercentage);
    }

    /// <summary>
    /// A zero file size reads as 100, so there is no division by zero; counts above the size are
    /// capped at 100.
    /// </summary>
    private int Percentage(ulong bytes) => _fileSize == 0 ? 100 : (int)Math.Min(100, bytes * 100 / _fileSize);
}
