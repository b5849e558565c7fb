using System;
using System.Threading.Tasks;
using TransferService.Application.Enumerations;
using TransferService.Application.Interfaces.Application.Trackers;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.Devices;
using TransferService.Application.Models.TransferableEntities.Firmware;
using TransferService.Application.Models.TransferableEntities.PublicKeys;
using TransferService.Application.Models.TransferableEntities.RecordingEvents;
using TransferService.Application.Models.TransferableEntities.StateCaptures;

namespace TransferService.Application.Interfaces.Infrastructure;

/// <summary>
/// Every call is scoped to a device serial number, which selects the credentials used. Any call may
/// fail when the server is offline.
/// </summary>
public interface IEcmClient
{
    /// <summary>
    /// Uploads metadata file for a recording event to the ECM
    /// </summary>
    /// <param name="serialNumber">The serial number of the device owner of the event. Useful for when we need to determine whether we should be using a DVR certificate or an ECM certificate.</param>
    /// <param name="reid">The event's REID</param>
    /// <param name="fileDescriptor">The file to be uploaded</param>
    /// <param name="progressTracker">Tracks upload progress of the file asset</param>
    /// <param name="transferHash">Asset file checksum</param>
    /// <param name="deviceId">The device's unique identifier</param>
    /// <returns>The updated status for the event after the file was processed</returns>
    Task<RecordingEventStatus> UploadRecordingEventMetadataAsync(string serialNumber, string reid, FileDescriptor fileDescriptor, IFileProgressTracker progressTracker, string transferHash, Guid deviceId);

    /// <summary>
    /// Upload an asset file to the server
    /// </summary>
    /// <param name="serialNumber">The serial number of the device owner of the event. Useful for when we need to determine whether we should be using a DVR certificate or an ECM certificate.</param>
    /// <param name="reid">The event's REID</param>
    /// <param name="fileDescriptor">The file to be uploaded</param>
    /// <param name="progressTracker">Tracks upload progress of the file asset</param>
    /// <returns>The updated asset file after processing</returns>
    Task<RecordingEventAsset> UploadAssetFileAsync(string serialNumber, string reid, RecordingEventAsset asset, IFileProgressTracker progressTracker);

    /// <summary>
    /// Requests and downloads the event status file for the specified REID
    /// </summary>
    /// <param name="reid">The event's REID</param>
    /// <param name="fullPathToSave">The destination path to save to</param>
    /// <param name="deviceSerialNumber">Device unit serial number</param>
    /// <param name="progressTracker"></param>
    /// <param name="handleNotFoundAsError"></param>
    Task DownloadEventStatusFileAsync(string reid, string fullPathToSave, string deviceSerialNumber, IEventStatusProgressTracker progressTracker, bool handleNotFoundAsError = false);

    /// <summary>
    /// Perform a health check with the ECM API
    /// </summary>
    Task<bool> HealthCheck();

    /// <summary>
    /// Upload DVR public key to EL.
    /// </summary>
    /// <param name="publicKey">The relative path to the public key to upload</param>
    Task UploadDvrPublicKeyFileAsync(DvrPublicKey publicKey);

    /// <summary>
    /// Download the evidence library's public key
    /// </summary>
    /// <param name="fullPathToSave">Where to save this asset pack</param>
    /// <param name="deviceSerialNumber">Device unit serial number</param>
    Task DownloadELPublicKeyAsync(string fullPathToSave, string deviceSerialNumber);

    /// <summary>
    /// Download latest officer list from ECM
    /// </summary>
    /// <param name="deviceConfigurationId">Id of the device containing the officer list</param>
    /// <param name="deviceSerialNumber">Device unit serial number</param>
    /// <param name="fullPathToSave">Where to save the latest officer list archive file</param>
    Task DownloadOfficerListAsync(string deviceConfigurationId, string deviceSerialNumber, string fullPathToSave);

    /// <summary>
    /// Download latest configuration from ECM
    /// </summary>
    /// <param name="deviceId">Id of the device containing the configuration</param>
    /// <param name="deviceSerialNumber">Device unit serial number</param>
    /// <param name="fullPathToSave">Where to save the configuration archive file</param>
    Task DownloadConfigAsync(Guid deviceId, string deviceSerialNumber, string fullPathToSave);

    /// <summary>
    /// Upload device registration to EL.
    /// </summary>
    /// <param name="registrationMetadata"></param>
    Task UploadRegistrationMetadataAsync(DeviceRegistration registrationMetadata);

    /// <summary>
    /// Creates the state capture asset
    /// </summary>
    /// <param name="fileName">The name of the state capture file</param>
    /// <param name="deviceId">The capturing device unique id</param>
    /// <param name="deviceSerialNumber">Device unit serial number</param>
    Task<StateCaptureAsset> CreateStateCaptureAsync(string fileName, Guid deviceId, string deviceSerialNumber);

    /// <summary>
    /// Uploads state capture asset to the ECM server
    /// </summary>
    /// <param name="stateCapture"></param>
    /// <param name="stateCaptureId"></param>
    /// <param name="progressTracker"></param>
    /// <returns></returns>
    Task<StateCaptureAsset> UploadStateCaptureFileAsync(StateCapture stateCapture, Guid stateCaptureId, IFileProgressTracker progressTracker);

    /// <summary>
    /// Requests and downloads the event status file for the specified state capture
    /// </summary>
    /// <param name="stateCaptureId">State capture unique id</param>
    /// <param name="deviceSerialNumber">Device unit serial number</param>
    /// <param name="fullPathToSave">The destination path to save to</param>
    /// <param name="progressTracker">Progress tracker</param>
    Task DownloadStateCaptureStatusFileAsync(Guid stateCaptureId, string deviceSerialNumber, string fullPathToSave, IStateCaptureStatusProgressTracker progressTracker);

    /// <summary>
    /// Request latest firwmare version for the specified device
    /// </summary>
    /// <param name="deviceId">The capturing device unique id</param>
    /// <param name="deviceSerialNumber">Device unit serial number</param>
    Task<DeviceLatestFirmware> GetDeviceLatestFirmwareInfoAsync(Guid deviceId, string deviceSerialNumber);

    /// <summary>
    /// Request encrypted firmware data from blob file storage by provided link
    /// </summary>
    /// <param name="firmwareDataUri">Download link & content metainformation</param>
    /// <param name="deviceSerialNumber">Device unit serial number</param>
    /// <returns>Encrypted firmware data with encryption related information</returns>
    Task<EncryptedFirmwareData> GetEncryptedFirmwareData(Uri firmwareDataUri, string deviceSerialNumber);

    /// <summary>
    /// Save a firmware encryption key package
    /// </summary>
    ///<param name="firmwareKeyUri">Download link & content metainformation</param>
    /// <param name="fullPathToSave">Where to save a unzipped firmware key pair</param>
    /// <param name="deviceSerialNumber">Device unit serial number</param>
    Task DownloadFirmwareKeyPackageAsync(Uri firmwareKeyUri, string fullPathToSave, string deviceSerialNumber);
}
