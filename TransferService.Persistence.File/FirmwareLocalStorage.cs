/*
 * Keeps downloaded firmware packages in a folder under the machine-wide application data directory
 * and copies them to a destination such as a USB drive. A copy is written through
 * IFileSystemHandler into a temporary part file next to the destination. It can be Base64-encoded
 * line by line with WgToBase64Transform, reports its progress to the seamless upgrade tracker, and
 * is then renamed. The destination name therefore appears only after writing succeeded. A download
 * counts as complete when the file exists and its checksum matches. Older packages are deleted
 * from the directory of a newer one.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using TransferService.Application.Configuration;
using TransferService.Application.Constants;
using TransferService.Application.Interfaces.Application.Trackers;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Models.TransferableEntities.Firmware;

namespace TransferService.Persistence.File
{
    public class FirmwareLocalStorage : IFirmwareLocalStorage
    {
        /// <summary>
        /// Fixed name, so a part file left by a failed copy is replaced by the next attempt, which
        /// deletes any existing file before writing.
        /// </summary>
        private const string PartFileName = "firmware.part";

        // Defines in how many characters a single line of text will be cut.
        // It will be reset after the specified number is reached.
        private const int Base64FileLineLength = 64;
        private readonly string _localStoragePath;
        private readonly IFileSystemHandler _fileSystemHandler;
        private readonly ILogger<FirmwareLocalStorage> _logger;
        private readonly FirmwarePackageSavingConfiguration _firmwarePackageSavingConfiguration;
        private readonly ISeamlessUpgradeTracker _seamlessUpgradeTracker;

        public FirmwareLocalStorage(IFileSystemHandler fileSystemHandler, FirmwarePackageSavingConfiguration firmwarePackageSavingConfiguration,
            ISeamlessUpgradeTracker seamlessUpgradeTracker, ILogger<FirmwareLocalStorage> logger)
        {
            _fileSystemHandler = fileSystemHandler;
            // Firmware is stored under the common application data folder, in the
            // ServiceProgramData and Firmware subdirectories, and each package is stored by its
            // name.
            _localStoragePath = Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DirectoryNames.ServiceProgramData, DirectoryNames.Firmware);
            _firmwarePackageSavingConfiguration = firmwarePackageSavingConfiguration;
            _seamlessUpgradeTracker = seamlessUpgradeTracker;
            _logger = logger;
        }

        /// <summary>
        /// Returns false when the file is missing. Otherwise the checksum decides, and unsupported
        /// checksum types count as correct.
        /// </summary>
        public async Task<bool> CheckIfFirmwareIsCorrectlyDownloaded(string firmwareName, CheckSum checkSum)
        {
            var fileLocation = GetFirmwareStorageFullPath(firmwareName);
            var fileExists = _fileSystemHandler.FileExists(fileLocation);

            if (fileExists)
            {
                fileExists = await _fileSystemHandler
                    .VerifyCheckSum(fileLocation, checkSum);
            }

            return fileExists;
        }

        public async Task CopyFirmware(string firmwareName, string destinationPath)
        {
            // An existing destination is accepted as it is: it is neither verified nor
            // overwritten.
            if (_fileSystemHandler.FileExists(destinationPath))
            {
                _logger.LogInformation("Firmware package is already saved on {destinationPath}", destinationPath);
                return;
            }
            var firmwareFileLocation = GetFirmwareStorageFullPath(firmwareName);

            await using var fileReadStream = _fileSystemHandler.OpenFileForReading(firmwareFileLocation);
            // Writing to a part file in the destination's own directory makes the Move below a
            // rename, so the destination name never points to a half-written package.
            var partFilePath = Path.Combine(Path.GetDirectoryName(destinationPath), PartFileName);
            Action<ulong> onProgressUpdated = progress => _seamlessUpgradeTracker.HandleUsbTransferProgressEvent(progress);

            if (_firmwarePackageSavingConfiguration.ShouldBeBase64Encoded)
            {
                using (var base64Transform = new WgToBase64Transform(Base64FileLineLength))
                await using (var finalStream = new CryptoStream(fileReadStream, base64Transform, CryptoStreamMode.Read))
                {
                    // Base64 turns every 3 bytes into 4 characters, and one newline follows every
                    // 64 characters. A 3000-byte package gives 4000 × 65/64 = 4062.5, which is
                    // rounded up to 4063 bytes.
                    ulong requiredSpaceToStoreFirmwarePackage = (ulong)Math.Ceiling(fileReadStream.Length * 4d / 3d * (1d + 1d / Base64FileLineLength));
                    await _fileSystemHandler.WriteIntoFileAsyncWithProgressTracking(partFilePath, finalStream, requiredSpaceToStoreFirmwarePackage, onProgressUpdated);
                }
            }
            else
            {
                // Unencoded copies need exactly the source length in free space.
                await _fileSystemHandler.WriteIntoFileAsyncWithProgressTracking(partFilePath, fileReadStream, (ulong)fileReadStream.Length, onProgressUpdated);
            }

            // Move fails if the destination already exists, which the early return above checks
            // for.
            System.IO.File.Move(partFilePath, destinationPath);

            _logger.LogInformation("Firmware package successfully saved to {destinationPath}", destinationPath);
        }

        public string GetFirmwareStorageFullPath(string firmwareName)
        {
            return Path.Join(_localStoragePath, firmwareName);
        }

        /// <summary>
        /// Deletes every other file in the directory of newFirmwarePath. Subdirectories are left
        /// alone, and a failure on one file does not stop the rest.
        /// </summary>
        public void RemoveOutdatedFirmware(string newFirmwarePath)
        {
            // Paths are compared as exact strings, so newFirmwarePath must be written in the same
            // form as the paths Directory.GetFiles builds for that directory.
            var filesToDelete = Directory.GetFiles(Path.GetDirectoryName(newFirmwarePath)).Where(file => file != newFirmwarePath);

            foreach (var filePath in filesToDelete)
            {
                try
                {
                    _fileSystemHandler.RemoveFile(filePath);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Can't remove file: {filePath}", filePath);
                }
            }
        }
    }
}
