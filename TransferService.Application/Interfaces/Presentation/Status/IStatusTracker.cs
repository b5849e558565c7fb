using System;
using System.Collections.Generic;
using TransferService.Application.Enumerations;
using TransferService.Application.Models.Entities;
using TransferService.Application.Models.TransferableEntities.RecordingEvents;
using TransferService.Application.Models.TransferableEntities.StateCaptures;

namespace TransferService.Application.Interfaces.Presentation.Status;

/// <summary>
/// A single shared tracker holds the UI state for both recording events and state captures, despite
/// the event-centric names.
/// </summary>
public interface IStatusTracker
{
    int TotalEntities { get; set; }
    int CurrentEntity { get; set; }
    int TotalFiles { get; set; }
    int TotalDevices { get; set; }

    /// <summary>
    /// A null date means no certificate date is known yet.
    /// </summary>
    DateTime? CertificateExpirationDate { get; set; }
    bool IsUsbPluggedIn { get; set; }

    UsbDriveInfo CurrentUsbDrive { get; set; }

    #region Event Upload

    void StartEventUpload();
    void StartFirmwareDownload(int fileAmount);
    void CompleteFirmwareDownload();
    void StartEventStatusFileRetrieval(int totalFiles, int currentNumber);

    /// <summary>
    /// Progress is an integer value, presumably a percentage, that sets the bar directly.
    /// </summary>
    void AssignProgressBar(int progress);

    void RefreshStatusDownloadProgress(int retryCount, int finishedAttempt);

    #endregion

    #region Recording Events

    void StartNextEvent();
    void SetCompletedAssets(int assetsCompleted);

    /// <summary>
    /// The number identifies a file slot. Calls upsert by number, so repeating the same number
    /// updates that slot instead of adding one.
    /// </summary>
    void UpsertFileTransfer(int number, int progress, long latestBytesTransferred, DateTime timestamp);
    /// <summary>
    /// Completing a transfer reports its size in kilobytes, while UpsertFileTransfer reports bytes.
    /// </summary>
    void CompleteFileTransfer(int number, decimal kiloBytesTransferred);

    /// <summary>
    /// ResetProcessStatus clears progress only, ResetCertificateStatus clears the certificate
    /// state, and ResetEverything clears both.
    /// </summary>
    void ResetProcessStatus();
    void ResetCertificateStatus();
    void ResetEverything();

    void ServerConnected();
    void ServerOffline();

    #endregion

    #region Events

    void SetEventList(IEnumerable<RecordingEvent> recordingEvents);
    /// <summary>
    /// Entries are keyed by REID, which must match an event passed to SetEventList.
    /// </summary>
    void UpdateEventList(string reid, UploadStatus status);

    void RemoveFileTransfer(int index);

    #endregion

    #region State Captures

    /*
     * Note: this Status Tracker frequently refers to "Event(s)", which is a result of it
     * being developed specifically for recording events. Some of these methods being
     * mentioned are used just by state captures/entities but they still refer to them as events.
     * Ideally a singular status tracker should exist for state captures and recording events respectively,
     * as well as static tracking that is shared between the two.
     */

    void SetStateCaptureList(IEnumerable<StateCapture> stateCaptures);
    void StartStateCaptureUpload();

    void StartNextStateCapture();

    /// <summary>
    /// State captures are keyed by file name rather than by id.
    /// </summary>
    void UpdateStateCaptureList(string fileName, UploadStatus status);
    void StartStateCaptureStatusFileRetrieval(int totalFiles, int currentNumber);

    #endregion
}
