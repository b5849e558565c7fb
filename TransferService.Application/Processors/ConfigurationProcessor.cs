/*
 * For each device, downloads the officer list zip and the configuration zip from the ECM into
 * root/<DirectoryNames.Dvr>/<serial number>. Devices are handled one after another, because each
 * download is awaited before the next starts. Each download runs inside PerDeviceStep, so a
 * failing device is logged and the loop goes on. A transient ECM failure or a removed drive
 * propagates and ends the loop. A null device list is treated as empty.
 */
using Microsoft.Extensions.Logging;
using TransferService.Application.Constants;
using TransferService.Application.Interfaces.Application.Processors;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Interfaces.Presentation.Status;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.Devices;

namespace TransferService.Application.Processors
{
    /// <summary>
    /// Writes each device's officer list and configuration into its DVR folder on the drive.
    /// </summary>
    public class ConfigurationProcessor : IConfigurationProcessor
    {
        private readonly ILogger<ConfigurationProcessor> _logger;
        private readonly IEcmClient _ecmClient;
        private readonly IStatusTracker _statusTracker;

        public ConfigurationProcessor(ILogger<ConfigurationProcessor> logger, IEcmClient ecmClient, IStatusTracker statusTracker)
        {
            _logger = logger;
            _ecmClient = ecmClient;
            _statusTracker = statusTracker;
        }

        /// <summary>
        /// The officer list is requested by the device's ConfigurationId, not by its DeviceId.
        /// </summary>
        public async Task DownloadOfficersAsync(TransferableEntityList<DeviceRegistration>? devices, string root)
        {
            foreach (var device in devices ?? new TransferableEntityList<DeviceRegistration>())
            {
                var fullPathToSave = Path.Combine(root, DirectoryNames.Dvr, device.SerialNumber, FileNames.OfficerListZip);
                await PerDeviceStep.RunAsync(_statusTracker, _logger, device.SerialNumber,
                    () => _ecmClient.DownloadOfficerListAsync(device.ConfigurationId, device.SerialNumber, fullPathToSave));
            }
        }

        /// <summary>
        /// A device without a DeviceId is requested with Guid.Empty rather than skipped.
        /// </summary>
        public async Task DownloadConfigurationAsync(TransferableEntityList<DeviceRegistration>? devices, string root)
        {
            foreach (var device in devices ?? new TransferableEntityList<DeviceRegistration>())
            {
                var fullPathToSave = Path.Combine(root, DirectoryNames.Dvr, device.SerialNumber, FileNames.ConfigZip);
                await PerDeviceStep.RunAsync(_statusTracker, _logger, device.SerialNumber,
                    () => _ecmClient.DownloadConfigAsync(device.DeviceId ?? Guid.Empty, device.SerialNumber, fullPathToSave));
            }
        }
    }
}
