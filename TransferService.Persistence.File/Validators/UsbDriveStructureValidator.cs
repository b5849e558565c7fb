/*
 * Checks whether a drive root has the expected folder layout. Here that means only that the
 * subdirectory named by DirectoryNames.Data exists directly beneath it. The outcome is logged and
 * returned as a boolean.
 */
using Microsoft.Extensions.Logging;
using TransferService.Application.Constants;
using TransferService.Application.Interfaces.Infrastructure;
using System.IO;

namespace TransferService.Persistence.File.Validators
{
    public class UsbDriveStructureValidator : IUsbDriveStructureValidator
    {
        private readonly IFileSystemHandler _fileSystemHandler;
        private readonly ILogger<UsbDriveStructureValidator> _logger;

        public UsbDriveStructureValidator(IFileSystemHandler fileSystemHandler, ILogger<UsbDriveStructureValidator> logger)
        {
            _fileSystemHandler = fileSystemHandler;
            _logger = logger;
        }

        /// <summary>
        /// Only the existence of the directory is checked; its contents are never inspected.
        /// </summary>
        public bool IsValid(string root)
        {
            var dataPath = Path.Combine(root, DirectoryNames.Data);
            if (!_fileSystemHandler.DirectoryExists(dataPath))
            {
                _logger.LogInformation("Data directory doesn't exist at the USB drive's root directory.");
                return false;
            }

            _logger.LogInformation("USB drive file structure is valid, USB drive root - {DriveRoot}", root);
            return true;
        }
    }
}
