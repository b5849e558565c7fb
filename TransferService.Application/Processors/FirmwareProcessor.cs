/*
 * Puts the latest firmware package and its key into each device's DVR folder. For each device, in
 * order, it fetches the firmware info and the encrypted package data, then reuses the package from
 * local storage if a file with the same name and checksum is held there, and otherwise downloads
 * it there with one retry. It then copies the package into the DVR folder under a versioned name
 * and downloads the key package beside it. The seamless-upgrade tracker is told, per device,
 * whether the package is only transferred or downloaded and transferred, and when the copy is
 * done. It is told once, at the end, that the firmware download is complete.
 */
using Microsoft.Extensions.Logging;
using TransferService.Application.Constants;
using TransferService.Application.Exceptions;
using TransferService.Application.Interfaces.Application.Processors;
using TransferService.Application.Interfaces.Application.Trackers;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Interfaces.Presentation.Status;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.Devices;
using TransferService.Application.Models.TransferableEntities.Firmware;

namespace TransferService.Application.Processors
{
    /// <summary>
    /// Puts each device's latest firmware package and its key into the device's DVR folder,
    /// downloading the package into the local storage first unless it is already held intact.
    /// </summary>
    public class FirmwareProcessor : IFirmwareProcessor
    {
        private readonly ILogger<FirmwareProcessor> _logger;
        private readonly IEcmClient _ecmClient;
        private readonly IExternalServiceClient _externalServiceClient;
        private readonly IFirmwareLocalStorage _firmwareLocalStorage;
        private readonly IStatusTracker _statusTracker;
        private readonly ISeamlessUpgradeTracker _seamlessUpgradeTracker;
        /// <summary>
        /// Wait between the first failed package download and its single retry.
        /// </summary>
        private readonly TimeSpan _firmwareDownloadRetrySleepDuration;

        public FirmwareProcessor(
            ILogger<FirmwareProcessor> logger,
            IEcmClient ecmClient,
            IExternalServiceClient externalServiceClient,
            IFirmwareLocalStorage firmwareLocalStorage,
            IStatusTracker statusTracker,
            ISeamlessUpgradeTracker seamlessUpgradeTracker,
            TimeSpan firmwareDownloadRetrySleepDuration)
        {
            _logger = logger;
            _ecmClient = ecmClient;
            _externalServiceClient = externalServiceClient;
            _firmwareLocalStorage = firmwareLocalStorage;
            _statusTracker = statusTracker;
            _seamlessUpgradeTracker = seamlessUpgradeTracker;
            _firmwareDownloadRetrySleepDuration = firmwareDownloadRetrySleepDuration;
        }

        public async Task DownloadFirmwareAsync(TransferableEntityList<DeviceRegistration>? devices, string root)
        {
            // With no devices, neither tracker is told anything, including no
            // CompleteFirmwareDownload.
            if (devices == null || !devices.Any())
            {
                _logger.LogInformation("No devices to save firmware for.");
                return;
            }

            // The count includes devices that later fail inside PerDeviceStep.
            _statusTracker.StartFirmwareDownload(devices.Count);
            try
            {
                foreach (var device in devices)
                {
                    await PerDeviceStep.RunAsync(_statusTracker, _logger, device.SerialNumber, () => SaveFirmwareAsync(device, root));
                }
            }
            finally
            {
                // Runs even when a transient failure or a ProcessAbortedException escapes
                // PerDeviceStep, so the tracker always sees the end of a started download.
                _seamlessUpgradeTracker.CompleteFirmwareDownload();
            }
        }

        private async Task SaveFirmwareAsync(DeviceRegistration device, string root)
        {
            // A missing DeviceId is sent as Guid.Empty.
            var latestFirmware = await _ecmClient.GetDeviceLatestFirmwareInfoAsync(device.DeviceId ?? Guid.Empty, device.SerialNumber);
            var firmwareData = await _ecmClient.GetEncryptedFirmwareData(latestFirmware.PackageDataUrl, device.SerialNumber);

            // The checksum check lets a package downloaded for an earlier device serve later
            // devices that need the same file.
            if (await _firmwareLocalStorage.CheckIfFirmwareIsCorrectlyDownloaded(firmwareData.FileName, firmwareData.CheckSum))
            {
                _logger.LogInformation("Firmware package {fileName} is already held.", firmwareData.FileName);
                _seamlessUpgradeTracker.StartProcessWithOnlyTransfer(firmwareData.FileSize);
            }
            else
            {
                _seamlessUpgradeTracker.StartProcessWithDownloadAndTransfer(firmwareData.FileSize);
                await DownloadPackageAsync(new DownloadFileData
                {
                    DownloadUri = firmwareData.GetEncryptedFirmwarePackageUrl,
                    FullPathToSave = _firmwareLocalStorage.GetFirmwareStorageFullPath(firmwareData.FileName),
                    ExpectedCheckSum = firmwareData.CheckSum,
                    DeviceSerialNumber = device.SerialNumber,
                    RootPath = root,
                    FileSize = firmwareData.FileSize
                });
            }

            var dvrDirectory = Path.Combine(root, DirectoryNames.Dvr, device.SerialNumber);
            // The copy source is the local-storage file named by the package data, so the package
            // is always in storage by this point, either found there or just downloaded.
            await _firmwareLocalStorage.CopyFirmware(firmwareData.FileName,
                Path.Combine(dvrDirectory, string.Format(FileNames.FirmwareFileName, latestFirmware.Version, string.Empty)));
            // Reported before the key download. If the key download then fails, the transfer stays
            // reported as complete, and PerDeviceStep logs the device failure.
            _seamlessUpgradeTracker.CompleteFirmwareTransfer();
            await _ecmClient.DownloadFirmwareKeyPackageAsync(firmwareData.GetEncryptedFirmwareKeyUrl,
                Path.Combine(dvrDirectory, string.Format(FileNames.FirmwareEncryptionKeyFileName, latestFirmware.Version)), device.SerialNumber);
            _logger.LogInformation("Firmware {version} saved for device {serialNumber}.", latestFirmware.Version, device.SerialNumber);
        }

        /// <summary>
        /// Only ExternalClientException and TransientEcmAvailabilityErrorException get a retry, and
        /// only one. Example: the first try throws ExternalClientException, the method waits the
        /// configured duration, and a successful second try continues normally. If the second try
        /// throws ExternalClientException, PerDeviceStep logs it and moves to the next device. A
        /// transient failure on the second try stops the run.
        /// </summary>
        private async Task DownloadPackageAsync(DownloadFileData downloadFileData)
        {
            try
            {
                await _externalServiceClient.DownloadFile(downloadFileData);
            }
            catch (Exception e) when (e is ExternalClientException or TransientEcmAvailabilityErrorException)
            {
                _logger.LogWarning(e, "Firmware package download failed, trying once more.");
                await Task.Delay(_firmwareDownloadRetrySleepDuration);
                await _externalServiceClient.DownloadFile(downloadFileData);
            }
        }
    }
}
