/*
 * Runs two independent passes, each through PerDeviceStep so that one device's failure is logged
 * and the rest go on. The first uploads each DVR public key to the ECM. The second downloads the
 * evidence library's public key zip into root/<DirectoryNames.Dvr>/<serial number> for each
 * device. Both stop on a transient ECM failure or a removed drive. A null or empty key list is
 * logged and skipped. A null device list is treated as empty without logging.
 */
using Microsoft.Extensions.Logging;
using TransferService.Application.Constants;
using TransferService.Application.Interfaces.Application.Processors;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Interfaces.Presentation.Status;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.Devices;
using TransferService.Application.Models.TransferableEntities.PublicKeys;

namespace TransferService.Application.Processors
{
    /// <summary>
    /// Uploads the DVRs' public keys and writes the evidence library's public key into each
    /// device's DVR folder on the drive.
    /// </summary>
    public class PublicKeyProcessor : IPublicKeyProcessor
    {
        private readonly ILogger<PublicKeyProcessor> _logger;
        private readonly IEcmClient _ecmClient;
        private readonly IStatusTracker _statusTracker;

        public PublicKeyProcessor(ILogger<PublicKeyProcessor> logger, IEcmClient ecmClient, IStatusTracker statusTracker)
        {
            _logger = logger;
            _ecmClient = ecmClient;
            _statusTracker = statusTracker;
        }

        /// <summary>
        /// Keys are uploaded one at a time, and failures are attributed to the key's DeviceSerial
        /// in the log.
        /// </summary>
        public async Task UploadDvrPublicKeysAsync(TransferableEntityList<DvrPublicKey>? publicKeys)
        {
            if (publicKeys == null || !publicKeys.Any())
            {
                _logger.LogInformation("No DVR public keys found.");
                return;
            }

            foreach (var publicKey in publicKeys)
            {
                await PerDeviceStep.RunAsync(_statusTracker, _logger, publicKey.DeviceSerial,
                    () => _ecmClient.UploadDvrPublicKeyFileAsync(publicKey));
            }
        }

        public async Task DownloadELPublicKeyAsync(TransferableEntityList<DeviceRegistration>? devices, string root)
        {
            foreach (var device in devices ?? new TransferableEntityList<DeviceRegistration>())
            {
                // The same ECM key is downloaded separately into each device's folder, with one
                // request per device.
                var fullPathToSave = Path.Combine(root, DirectoryNames.Dvr, device.SerialNumber, FileNames.ELPublicKeyZip);
                await PerDeviceStep.RunAsync(_statusTracker, _logger, device.SerialNumber,
                    () => _ecmClient.DownloadELPublicKeyAsync(fullPathToSave, device.SerialNumber));
            }
        }
    }
}
