namespace TransferService.Application.Interfaces.Application.Trackers;

/// <summary>
/// Seamless update tracker
/// </summary>
public interface ISeamlessUpgradeTracker
{
    /// <summary>
    /// Start tracking a process only with usb tranfer
    /// </summary>
    /// <param name="fileSize">File size in bytes</param>
    void StartProcessWithOnlyTransfer(ulong fileSize);

    /// <summary>
    /// Start tracking a process of download and transfer
    /// </summary>
    /// <param name="fileSize">File size in bytes</param>
    void StartProcessWithDownloadAndTransfer(ulong fileSize);

    /// <summary>
    /// Handle progress information for a usb transfer process
    /// </summary>
    /// <param name="bytesTransferred">Bytes were read and wrote</param>
    void HandleUsbTransferProgressEvent(ulong bytesTransferred);

    /// <summary>
    /// Complete a download process
    /// </summary>
    void CompleteFirmwareDownload();

    /// <summary>
    /// Complete a usb transfer process
    /// </summary>
    void CompleteFirmwareTransfer();

    /// <summary>
    /// Handle progress information for a http download process
    /// </summary>
    ///<param name="bytesTransferred">Bytes were transferred</param>
    void HandleHttpSendProgressEvent(ulong bytesTransferred);
}
