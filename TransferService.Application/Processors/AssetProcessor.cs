/*
 * Uploads one asset file through the ECM client and sends it again while the returned status is
 * Incomplete. It waits the configured delay between tries and gives up after the configured number
 * of retries. A single progress tracker, built from the asset index and file size, is passed to
 * every attempt. Once the status is no longer Incomplete, the status tracker is told that the
 * asset's file transfer is complete.
 */
using Microsoft.Extensions.Logging;
using TransferService.Application.Configuration;
using TransferService.Application.Enumerations;
using TransferService.Application.Exceptions;
using TransferService.Application.Interfaces.Application.Processors;
using TransferService.Application.Interfaces.Application.Trackers;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Interfaces.Presentation.Status;
using TransferService.Application.Models.TransferableEntities.RecordingEvents;

namespace TransferService.Application.Processors
{
    /// <summary>
    /// Uploads one asset of a recording event, sending it again while the ECM answers Incomplete.
    /// </summary>
    public class AssetProcessor : IAssetProcessor
    {
        private readonly ILogger<AssetProcessor> _logger;
        private readonly IEcmClient _ecmClient;
        private readonly IStatusTracker _statusTracker;
        private readonly IProgressTrackerFactory _progressTrackerFactory;
        private readonly RecordingEventsUploadConfiguration _configuration;

        public AssetProcessor(
            ILogger<AssetProcessor> logger,
            IEcmClient ecmClient,
            IStatusTracker statusTracker,
            IProgressTrackerFactory progressTrackerFactory,
            RecordingEventsUploadConfiguration configuration)
        {
            _logger = logger;
            _ecmClient = ecmClient;
            _statusTracker = statusTracker;
            _progressTrackerFactory = progressTrackerFactory;
            _configuration = configuration;
        }

        public async Task UploadAssetAsync(string serialNumber, RecordingEventAsset asset, string reid)
        {
            // Checked before any upload. RecordingEventsProcessor runs assets in parallel, so this
            // exception also stops further assets of the event from starting.
            if (asset.FileDescriptor == null)
            {
                throw new NoAssetException($"Asset {asset.Index} of recording event {reid} has no file on the drive.");
            }

            IFileProgressTracker progressTracker =
                _progressTrackerFactory.CreateFileProgressTracker(asset.Index, asset.FileDescriptor.Size);
            var uploadedAsset = await _ecmClient.UploadAssetFileAsync(serialNumber, reid, asset, progressTracker);
            // The counter counts retries, not uploads. With a maximum of 3, the asset is uploaded
            // at most 4 times: the first upload plus retries 1 to 3. At attempt 4 it throws. With
            // a maximum of 0, the first Incomplete status throws at once, with no retry.
            for (var attempt = 1; uploadedAsset.Status == AssetStatus.Incomplete; attempt++)
            {
                if (attempt > _configuration.GetAssetStatusMaxRetryAttempt)
                {
                    throw new EcmClientException($"Asset {asset.Index} of recording event {reid} is still incomplete.");
                }

                _logger.LogInformation("Asset {index} of recording event {reid} is incomplete, attempt {attempt}.", asset.Index, reid, attempt);
                await Task.Delay(_configuration.GetAssetStatusDelay);
                uploadedAsset = await _ecmClient.UploadAssetFileAsync(serialNumber, reid, asset, progressTracker);
            }

            // Reached for any status other than Incomplete, so every such status is reported as a
            // completed transfer.
            _statusTracker.CompleteFileTransfer(asset.Index, asset.FileDescriptor.Size);
        }
    }
}
