/*
 * Uploads the state captures found on a USB drive one at a time, reporting each step to the shared
 * status tracker. For each capture it creates an asset in the cloud and uploads the file only when
 * that asset is new. It then downloads the resulting status file back to the drive and deletes the
 * local capture. A drive removal marks the remaining captures aborted and ends the run with
 * ProcessAbortedException. A transient cloud outage marks the capture suspended and propagates,
 * while other failures mark it as an error without stopping the loop, and the shared files.json is
 * deleted only when every capture succeeded.
 */
using Microsoft.Extensions.Logging;

using TransferService.Application.Enumerations;
using TransferService.Application.Exceptions;
using TransferService.Application.Interfaces.Application.Processors;
using TransferService.Application.Interfaces.Application.Trackers;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Interfaces.Presentation.Status;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.StateCaptures;

namespace TransferService.Application.Processors
{
    /// <summary>
    /// This class represents the processor for uploading state captures.
    /// </summary>
    public class StateCaptureProcessor : IStateCaptureProcessor
    {
        private readonly ILogger<StateCaptureProcessor> _logger;
        private readonly IEcmClient _ecmClient;
        /// <summary>
        /// Every disconnection check in this class reads CurrentUsbDrive from this tracker, so the
        /// drive must already be assigned on it when uploading starts.
        /// </summary>
        private readonly IStatusTracker _statusTracker;
        private readonly IFileSystemHandler _fileSystemHandler;
        private readonly IProgressTrackerFactory _progressTrackerFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="StateCaptureProcessor"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="ecmClient">The ECM client.</param>
        /// <param name="statusTracker">The status reporter.</param>
        /// <param name="fileSystemHandler">File system handler.</param>
        /// <param name="progressTrackerFactory">The progress tracker factory.</param>
        public StateCaptureProcessor(
            ILogger<StateCaptureProcessor> logger,
            IEcmClient ecmClient,
            IStatusTracker statusTracker,
            IFileSystemHandler fileSystemHandler,
            IProgressTrackerFactory progressTrackerFactory)
        {
            _logger = logger;
            _ecmClient = ecmClient;
            _statusTracker = statusTracker;
            _fileSystemHandler = fileSystemHandler;
            _progressTrackerFactory = progressTrackerFactory;
        }

        /// <summary>
        /// Uploads all state captures.
        /// </summary>
        /// <param name="stateCaptures">The state captures to be uploaded.</param>
        /// <returns>A task representing the asynchronous upload operation.</returns>
        public async Task UploadStateCapturesAsync(TransferableEntityList<StateCapture>? stateCaptures)
        {
            // A null or empty list returns before the tracker is touched, so no state capture
            // phase is reported at all.
            if (stateCaptures == null || !stateCaptures.Any())
            {
                _logger.LogInformation("No state captures to upload.");
                return;
            }

            // Starts true and is combined with each capture's result, so a single failure leaves
            // it false for the rest of the run.
            bool transferredSuccessfully = true;

            _logger.LogInformation("Transferring state captures...");
            _statusTracker.SetStateCaptureList(stateCaptures);
            _statusTracker.StartStateCaptureUpload();
            var entityCounter = 0;
            for (var i = 0; i < stateCaptures.Count; ++i)
            {
                // Once the drive is gone, each remaining capture is only marked aborted, so the
                // list reports every one of them instead of stopping at the first.
                if (_statusTracker.CurrentUsbDrive.Disconnected)
                {
                    _statusTracker.UpdateStateCaptureList(stateCaptures[i].FileDescriptor.Name, UploadStatus.Aborted);
                    continue;
                }

                _statusTracker.StartNextStateCapture();
                // Counts from 1 over attempted captures, e.g. the third attempted capture of five
                // reports 3 of 5.
                _statusTracker.CurrentEntity = ++entityCounter;
                _statusTracker.TotalEntities = stateCaptures.Count;
                _statusTracker.UpdateStateCaptureList(stateCaptures[i].FileDescriptor.Name, UploadStatus.Uploading);
                // The non-short-circuit &= still awaits the upload after an earlier failure, so
                // every capture is attempted; a transient error rethrown inside escapes here and
                // skips the remaining captures and the files.json removal.
                transferredSuccessfully &= await TryUploadStateCapture(stateCaptures[i],
                    stateCaptures.Count);
            }

            // Checked after the loop so a removal during the last capture also surfaces as an
            // abort instead of a normal finish.
            if (_statusTracker.CurrentUsbDrive.Disconnected)
            {
                throw new ProcessAbortedException(
                    $"Removal of drive \"{_statusTracker.CurrentUsbDrive.DriveRoot}\" detected.");
            }

            RemoveFilesJson(stateCaptures, transferredSuccessfully);
            _logger.LogInformation("State captures uploaded.");
        }

        /// <summary>
        /// Returns true only when the asset was handled, the status file downloaded and the local
        /// file removed; disconnection and ordinary errors return false, while a transient cloud
        /// error is rethrown.
        /// </summary>
        private async Task<bool> TryUploadStateCapture(StateCapture stateCapture, int totalStateCaptures)
        {
            try
            {
                _logger.LogInformation("State capture uploading");
                // The asset is named after the file without its extension, e.g. capture_01.zip
                // becomes capture_01.
                var name = Path.GetFileNameWithoutExtension(path: stateCapture.FileDescriptor.Name);
                StateCaptureAsset? stateCaptureAsset = await _ecmClient.CreateStateCaptureAsync(
                    fileName: name,
                    deviceId: stateCapture.GetDeviceId(),
                    deviceSerialNumber: stateCapture.DeviceSerial);

                // The file is uploaded only for a newly created (Pending) asset; for any other status the
                // upload is skipped and the status file is still fetched.
                if (stateCaptureAsset is { Status: StateCaptureStatus.Pending })
                {
                    // Each capture is a single file, so the file counter is set to 1 before its
                    // upload.
                    _statusTracker.TotalFiles = 1;
                    // The tracker is keyed by the capture's Index, which is not unique, and sized
                    // in kilobytes from the file descriptor.
                    IFileProgressTracker progressTracker =
                        _progressTrackerFactory.CreateFileProgressTracker(
                            fileIndex: stateCapture.Index,
                            fileSizeInKilobytes: stateCapture.FileDescriptor.Size);

                    // Upload file
                    await _ecmClient.UploadStateCaptureFileAsync(
                        stateCapture: stateCapture,
                        stateCaptureId: stateCaptureAsset.Id,
                        progressTracker: progressTracker);

                    // Reached only if the upload returned without throwing, so the whole file size
                    // is credited as transferred.
                    _statusTracker.CompleteFileTransfer(
                        number: stateCapture.Index,
                        kiloBytesTransferred: stateCapture.FileDescriptor.Size);
                }

                _statusTracker.StartStateCaptureStatusFileRetrieval(1, 1);
                // Gets the total capture count and this capture's Index so status retrieval
                // progress is reported across the whole set.
                IStateCaptureStatusProgressTracker stateCaptureStatusProgressTracker =
                    _progressTrackerFactory.CreateStateCaptureStatusProgressTracker(
                        totalStateCaptures,
                        stateCapture.Index);
                // Download status file
                await _ecmClient.DownloadStateCaptureStatusFileAsync(
                    stateCaptureAsset.Id,
                    stateCapture.DeviceSerial,
                    stateCapture.GetStatusFileFullPath(),
                    stateCaptureStatusProgressTracker);

                _statusTracker.UpdateStateCaptureList(stateCapture.FileDescriptor.Name, UploadStatus.Uploaded);
                // The local capture is deleted only after its status file was written to the
                // drive, so a failure at any earlier step leaves it on the drive.
                _fileSystemHandler.RemoveFile(stateCapture.FileDescriptor.FullPath);
                _logger.LogInformation("State capture transfer has finished");
                return true;
            }
            catch (Exception e)
            {
                // Disconnection is checked first, so any exception while the drive is removed
                // counts as an abort, even a transient one.
                if (_statusTracker.CurrentUsbDrive.Disconnected)
                {
                    _statusTracker.UpdateStateCaptureList(stateCapture.FileDescriptor.Name, UploadStatus.Aborted);
                }
                else if (e is TransientEcmAvailabilityErrorException)
                {
                    _logger.LogError(e, "A transient failure occurred.");
                    _statusTracker.UpdateStateCaptureList(stateCapture.FileDescriptor.Name, UploadStatus.Suspended);
                    // Rethrown so the loop in UploadStateCapturesAsync stops instead of trying
                    // further captures against an unavailable service.
                    throw;
                }
                else
                {
                    _logger.LogError(e, "Upload of state capture has failed.");
                    _statusTracker.UpdateStateCaptureList(stateCapture.FileDescriptor.Name, UploadStatus.Error);
                }

                return false;
            }
        }

        /// <summary>
        /// Deletes files.json only after a fully successful, non-empty run; the path comes from the
        /// first capture's folder with a backslash separator, e.g. folder D:\caps gives
        /// D:\caps\files.json.
        /// </summary>
        private void RemoveFilesJson(TransferableEntityList<StateCapture> stateCaptures, bool areSuccessfullyUploaded)
        {
            if (!areSuccessfullyUploaded || stateCaptures.Count <= 0)
            {
                return;
            }

            var filesJsonPath = stateCaptures.First().ContainingFolder + "\\files.json";
            _fileSystemHandler.RemoveFile(filesJsonPath);
        }
    }
}
