/*
 * Asks the ECM, one device at a time and blocking the caller, for each device's latest firmware
 * version and package data. It collects the needed package file names and deletes every
 * firmware-prefixed file in that device's DVR folder that is neither the latest package nor its
 * key. A device whose lookup or cleanup fails keeps its files and marks the result incomplete. The
 * local firmware storage is pruned only when every device succeeded and all of them need one and
 * the same package. A null or empty device list therefore removes nothing from the local storage.
 */
using Microsoft.Extensions.Logging;
using TransferService.Application.Constants;
using TransferService.Application.Interfaces.Application.Processors;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.Devices;

namespace TransferService.Application.Processors
{
    /// <summary>
    /// Removes the firmware packages and keys that no listed device's latest firmware needs, from
    /// the local storage and from each device's DVR folder on the drive.
    /// </summary>
    public class FirmwareCleaningProcessor : IFirmwareCleaningProcessor
    {
        /// <summary>
        /// Literal text of the firmware file-name format before its first placeholder, used as the
        /// search pattern for firmware files. The format must contain '{'. Otherwise IndexOf gives
        /// -1, and building the range throws when the type is first used.
        /// </summary>
        private static readonly string FirmwareFilePrefix = FileNames.FirmwareFileName[..FileNames.FirmwareFileName.IndexOf('{')];

        private readonly ILogger<FirmwareCleaningProcessor> _logger;
        private readonly IEcmClient _ecmClient;
        private readonly IFirmwareLocalStorage _firmwareLocalStorage;
        private readonly IFileSystemHandler _fileSystemHandler;

        public FirmwareCleaningProcessor(ILogger<FirmwareCleaningProcessor> logger, IEcmClient ecmClient,
            IFirmwareLocalStorage firmwareLocalStorage, IFileSystemHandler fileSystemHandler)
        {
            _logger = logger;
            _ecmClient = ecmClient;
            _firmwareLocalStorage = firmwareLocalStorage;
            _fileSystemHandler = fileSystemHandler;
        }

        public void RemoveUnrelatedData(TransferableEntityList<DeviceRegistration>? devices, string root)
        {
            var neededPackages = new HashSet<string>();
            var allDevicesKnown = true;
            foreach (var device in devices ?? new TransferableEntityList<DeviceRegistration>())
            {
                try
                {
                    // GetAwaiter().GetResult() blocks the calling thread and rethrows the original
                    // exception rather than an AggregateException. Unlike PerDeviceStep, the catch
                    // below absorbs every exception, transient ECM failures and a removed drive
                    // included.
                    var latestFirmware = _ecmClient.GetDeviceLatestFirmwareInfoAsync(device.DeviceId ?? Guid.Empty, device.SerialNumber).GetAwaiter().GetResult();
                    var firmwareData = _ecmClient.GetEncryptedFirmwareData(latestFirmware.PackageDataUrl, device.SerialNumber).GetAwaiter().GetResult();
                    neededPackages.Add(firmwareData.FileName);
                    // The kept names are built exactly as FirmwareProcessor builds them when
                    // writing, with the version and an empty second argument, so the file just
                    // written survives.
                    RemoveOutdatedFromDrive(Path.Combine(root, DirectoryNames.Dvr, device.SerialNumber),
                        string.Format(FileNames.FirmwareFileName, latestFirmware.Version, string.Empty),
                        string.Format(FileNames.FirmwareEncryptionKeyFileName, latestFirmware.Version));
                }
                catch (Exception e)
                {
                    allDevicesKnown = false;
                    _logger.LogWarning(e, "Latest firmware of device {serialNumber} is unknown; its firmware files stay.", device.SerialNumber);
                }
            }

            // The local storage keeps a single package, so it is cleaned only when every device
            // needs that same one.
            if (allDevicesKnown && neededPackages.Count == 1)
            {
                // Example: if devices A and B both need package P, the set holds one name and
                // storage is pruned to keep P. If A needs P and B needs Q, the count is 2 and
                // nothing is removed.
                _firmwareLocalStorage.RemoveOutdatedFirmware(_firmwareLocalStorage.GetFirmwareStorageFullPath(neededPackages.Single()));
            }
        }

        /// <summary>
        /// Only files starting with FirmwareFilePrefix are listed, so a key file is considered only
        /// if its name also carries that prefix. Name matching is case-sensitive, since Contains
        /// uses default string equality.
        /// </summary>
        private void RemoveOutdatedFromDrive(string dvrDirectory, params string[] neededFileNames)
        {
            // A device without a DVR folder is skipped silently. Directory.GetFiles would throw
            // here, and that would count as a failure for the device.
            if (!_fileSystemHandler.DirectoryExists(dvrDirectory))
            {
                return;
            }

            foreach (var filePath in Directory.GetFiles(dvrDirectory, FirmwareFilePrefix + "*")
                         .Where(filePath => !neededFileNames.Contains(Path.GetFileName(filePath))))
            {
                _fileSystemHandler.RemoveFile(filePath);
            }
        }
    }
}
