/*
 * Provides the file operations used elsewhere, built on System.IO: existence checks, deletions
 * that log their errors and swallow them, writes that remove any previous file and hand the copy
 * to ISafeFileWriter, and SHA-256 checksum verification. The two write methods log failures and
 * rethrow them, so callers still see them. A single SHA256 instance lives as long as the handler
 * and serves every verification until Dispose releases it.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using TransferService.Application.Constants;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Models.TransferableEntities.Firmware;
using TransferService.Persistence.File.Interfaces;

namespace TransferService.Persistence.File
{
    [ExcludeFromCodeCoverage]
    internal class FileSystemHandler : IFileSystemHandler, IDisposable
    {
        private readonly ILogger<FileSystemHandler> _logger;
        private readonly ISafeFileWriter _writer;

        /// <summary>
        /// Created once per handler and released in Dispose, so VerifyCheckSum reuses it for each
        /// file it hashes.
        /// </summary>
        private SHA256 _sha256 = SHA256.Create();

        public FileSystemHandler(ILogger<FileSystemHandler> logger, ISafeFileWriter fileWriter)
        {
            _logger = logger;
            _writer = fileWriter;
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public bool FileExists(string path)
        {
            return System.IO.File.Exists(path);
        }

        /// <summary>
        /// Deletes recursively. A missing directory is not an error, and any exception is logged
        /// and not rethrown, so the caller cannot tell whether the delete succeeded.
        /// </summary>
        public void RemoveDirectory(string fullPath)
        {
            try
            {
                _logger.LogInformation("Deleting directory {fullPath}.", fullPath);
                if (Directory.Exists(fullPath))
                    Directory.Delete(fullPath, true);
                _logger.LogInformation("Directory {fullPath} deleted.", fullPath);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "An error occurred while removing directory {fullPath}.", fullPath);
            }
        }

        /// <summary>
        /// Like RemoveDirectory, a missing file is skipped and failures are only logged.
        /// </summary>
        public void RemoveFile(string fullPath)
        {
            try
            {
                _logger.LogInformation("Deleting file {fullPath}.", fullPath);
                if (FileExists(fullPath))
                    System.IO.File.Delete(fullPath);
                _logger.LogInformation("File {fullPath} deleted.", fullPath);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "An error occurred while removing file {fullPath}.", fullPath);
            }
        }

        /// <summary>
        /// Any exception, including one from the delete, is logged and then rethrown unchanged.
        /// </summary>
        public async Task WriteIntoFileAsync(string fullPath, Stream content)
        {
            _logger.LogInformation("Writing into file {file}.", fullPath);

            try
            {
                // try to delete file if exists
                if (System.IO.File.Exists(fullPath))
                    System.IO.File.Delete(fullPath);

                await _writer.WriteAsyncWithRetry(fullPath, content);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Unexpected error occurred while writing into file {file}.", fullPath);
                throw;
            }
        }

        public async Task WriteIntoFileAsyncWithProgressTracking(string fullPath, Stream content, ulong requiredDiskSpace, Action<ulong> progressTracking = null)
        {
            _logger.LogInformation("Writing into file {file}, reuquires: {requiredDiskSpace} bytes", fullPath, requiredDiskSpace);
            try
            {
                // try to delete the file if it exists
                if (System.IO.File.Exists(fullPath))
                {
                    System.IO.File.Delete(fullPath);
                }

                var fileInfo = new FileInfo(fullPath);

                // Free space is read from the root of the target path's drive after the old file
                // has been deleted, so that file's space counts as available. With 500 bytes free
                // and requiredDiskSpace of 600, this throws before anything is written.
                DriveInfo driveInfo = new DriveInfo(fileInfo.Directory.Root.FullName);
                if ((ulong)driveInfo.AvailableFreeSpace < requiredDiskSpace)
                {
                    // This exception is raised outside the writer's retry policy, so it is never
                    // retried; the catch below logs it and rethrows it.
                    throw new Exception($"Not enough free disk space to save: {fullPath}, required: {requiredDiskSpace} but is: {driveInfo.AvailableFreeSpace}");
                }

                await _writer.WriteAsyncWithRetry(fullPath, content, progressTracking);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Unexpected error occurred while writing into file {file}.", fullPath);
                throw;
            }
        }

        public FileStream OpenFileForReading(string fullPath)
        {
            return System.IO.File.OpenRead(fullPath);
        }

        public async Task<bool> VerifyCheckSum(string filePath, CheckSum checkSum)
        {
            // A null checkSum, or any type other than SHA256, skips hashing and reports success.
            if (checkSum?.Type != CheckSumTypes.SHA256)
            {
                _logger.LogWarning("CheckSum type :"+(checkSum?.Type ?? "NULL")+" is not supported and therefore the firmware checksum will not be verified.");
                return true;
            }

            await using var reader = System.IO.File.OpenRead(filePath);
            var hashResult = await _sha256.ComputeHashAsync(reader);

            // BitConverter produces uppercase byte pairs joined by dashes: bytes 0xAB, 0x0C become
            // "AB-0C" and then "AB0C". The == comparison is ordinal, so checkSum.Value must be
            // uppercase hex to match.
            var firmwareShaHash = BitConverter.ToString(hashResult).Replace("-", string.Empty);
            return firmwareShaHash == checkSum.Value;
        }

        public void Dispose()
        {
            // The field is set to null afterwards, so a second Dispose call does nothing.
            _sha256?.Dispose();
            _sha256 = null;
        }
    }
}
