/*
 * Uploads the recording events one by one and keeps the status tracker's event list, counters and
 * per-event status current. For each event it uploads the metadata first. If the ECM does not
 * report the event Complete, it uploads the assets in parallel through IAssetProcessor. It then
 * downloads the event's status file to the drive, marks the event Uploaded and deletes the event's
 * folder. Once the drive is disconnected, every remaining event is marked Aborted without being
 * tried, and the run ends with ProcessAbortedException. A transient ECM failure suspends the
 * current event and ends the run. Any other failure marks only that event as Error.
 */
using Microsoft.Extensions.Logging;
using TransferService.Application.Configuration;
using TransferService.Application.Enumerations;
using TransferService.Application.Exceptions;
using TransferService.Application.Interfaces.Application.Processors;
using TransferService.Application.Interfaces.Application.Trackers;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Interfaces.Presentation.Status;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.RecordingEvents;

namespace TransferService.Application.Processors
{
    /// <summary>
    /// Uploads each recording event: its metadata, then its assets unless the ECM already holds
    /// them all, then writes the event's status file to the drive and removes the event's folder.
    /// </summary>
    public class RecordingEventsProcessor : IRecordingEventsProcessor
    {
        private readonly ILogger<RecordingEventsProcessor> _logger;
        private readonly IEcmClient _ecmClient;
        private readonly IStatusTracker _statusTracker;
        private readonly IFileSystemHandler _fileSystemHandler;
        private readonly IProgressTrackerFactory _progressTrackerFactory;
        private readonly IAssetProcessor _assetProcessor;
        private readonly RecordingEventsUploadConfiguration _configuration;

        public RecordingEventsProcessor(
            ILogger<RecordingEventsProcessor> logger,
            IEcmClient ecmClient,
            IStatusTracker statusTracker,
            IFileSystemHandler fileSystemHandler,
            IProgressTrackerFactory progressTrackerFactory,
            IAssetProcessor assetProcessor,
            RecordingEventsUploadConfiguration configuration)
        {
            _logger = logger;
            _ecmClient = ecmClient;
            _statusTracker = statusTracker;
            _fileSystemHandler = fileSystemHandler;
            _progressTrackerFactory = progressTrackerFactory;
            _assetProcessor = assetProcessor;
            _configuration = configuration;
        }

        public async Task UploadRecordingEventsAsync(TransferableEntityList<RecordingEvent>? events)
        {
            // Nothing is passed to the status tracker when there is nothing to upload.
            if (events == null || !events.Any())
            {
                _logger.LogInformation("No recording events to upload.");
                return;
            }

            _logger.LogInformation("Transferring recording events...");
            _statusTracker.SetEventList(events);
            _statusTracker.StartEventUpload();

            // Counts only events actually started. Example: with 5 events and the drive removed
            // during the 2nd, the counter stops at 2, and events 3 to 5 are marked Aborted.
            var entityCounter = 0;
            for (var i = 0; i < events.Count; ++i)
            {
                // The loop does not break here, so every remaining event still receives the
                // Aborted status.
                if (_statusTracker.CurrentUsbDrive.Disconnected)
                {
                    _statusTracker.UpdateEventList(events[i].Reid, UploadStatus.Aborted);
                    continue;
                }

                _statusTracker.StartNextEvent();
                _statusTracker.CurrentEntity = ++entityCounter;
                _statusTracker.TotalEntities = events.Count;
                _statusTracker.UpdateEventList(events[i].Reid, UploadStatus.Uploading);
                // Returns normally on every failure except a transient one. A transient failure
                // ends the loop, and later events are not marked.
                await TryUploadEvent(events[i], events.Count, entityCounter);
            }

            // Thrown only after all events have a status, so the tracker shows which ones were
            // aborted.
            if (_statusTracker.CurrentUsbDrive.Disconnected)
            {
                throw new ProcessAbortedException(
                    $"Removal of drive \"{_statusTracker.CurrentUsbDrive.DriveRoot}\" detected.");
            }

            _logger.LogInformation("Recording events uploaded.");
        }

        private async Task TryUploadEvent(RecordingEvent recordingEvent, int totalEvents, int currentNumber)
        {
            try
            {
                _logger.LogInformation("Recording event {reid} uploading", recordingEvent.Reid);
                // Counts the metadata file as one more file. Example: 3 assets give 4 files.
                _statusTracker.TotalFiles = recordingEvent.Assets.Count + 1;

                IFileProgressTracker progressTracker = _progressTrackerFactory.CreateFileProgressTracker(
                    RecordingEvent.DefaultMetadataFileNumber, recordingEvent.MetadataFile.Size);
                var eventStatus = await _ecmClient.UploadRecordingEventMetadataAsync(
                    recordingEvent.DeviceSerial,
                    recordingEvent.Reid,
                    recordingEvent.MetadataFile,
                    progressTracker,
                    recordingEvent.MetadataTransferHash,
                    recordingEvent.GetDeviceId());
                _statusTracker.CompleteFileTransfer(RecordingEvent.DefaultMetadataFileNumber, recordingEvent.MetadataFile.Size);

                // An event the ECM already holds whole needs no assets again.
                if (eventStatus != RecordingEventStatus.Complete)
                {
                    await Parallel.ForEachAsync(recordingEvent.Assets,
                        new ParallelOptions { MaxDegreeOfParallelism = _configuration.MaxParallelAssetUploads },
                        async (asset, _) => await _assetProcessor.UploadAssetAsync(recordingEvent.DeviceSerial, asset, recordingEvent.Reid));
                }

                IEventStatusProgressTracker eventStatusProgressTracker =
                    _progressTrackerFactory.CreateEventStatusProgressTracker(totalEvents, currentNumber);
                // Runs even when no assets were uploaded, so the drive always gets the event's
                // status file.
                await _ecmClient.DownloadEventStatusFileAsync(
                    recordingEvent.Reid,
                    recordingEvent.GetStatusFileFullPath(),
                    recordingEvent.DeviceSerial,
                    eventStatusProgressTracker);

                _statusTracker.UpdateEventList(recordingEvent.Reid, UploadStatus.Uploaded);
                // Reached only after the status file is written. Any earlier failure leaves the
                // event's folder on the drive.
                _fileSystemHandler.RemoveDirectory(recordingEvent.ContainingFolder);
                _logger.LogInformation("Recording event {reid} transfer has finished", recordingEvent.Reid);
            }
            catch (Exception e)
            {
                // The drive check comes first, so any failure during removal, a transient one
                // included, is marked Aborted and swallowed. The loop then aborts the rest of the
                // events.
                if (_statusTracker.CurrentUsbDrive.Disconnected)
                {
                    _statusTracker.UpdateEventList(recordingEvent.Reid, UploadStatus.Aborted);
                }
                else if (e is TransientEcmAvailabilityErrorException)
                {
                    _logger.LogError(e, "A transient failure occurred.");
                    _statusTracker.UpdateEventList(recordingEvent.Reid, UploadStatus.Suspended);
                    // Rethrown to end the run, and the event stays Suspended.
                    throw;
                }
                else
                {
                    _logger.LogError(e, "Upload of recording event {reid} has failed.", recordingEvent.Reid);
                    _statusTracker.UpdateEventList(recordingEvent.Reid, UploadStatus.Error);
                }
            }
        }
    }
}
