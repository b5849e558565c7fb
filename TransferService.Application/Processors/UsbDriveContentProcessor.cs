/*
 * Runs one complete exchange with a plugged-in USB drive. It first checks that the drive holds
 * device data, then scans it for registrations, public keys, recording events, status requests and
 * state captures. Each set goes to its processor in a fixed order, before keys, officers,
 * configuration and optionally firmware are downloaded back onto the drive. The shared status
 * tracker is reset and pointed at the drive before any processor runs, since processors read the
 * drive state from it. Drive removal and ordinary errors are logged and swallowed, while a
 * transient cloud outage propagates; in every case the device cache and tracker are cleared and
 * OnUploadContentFinished is raised.
 */
using Microsoft.Extensions.Logging;

using TransferService.Application.Cache;
using TransferService.Application.Configuration;
using TransferService.Application.Exceptions;
using TransferService.Application.Extensions;
using TransferService.Application.Interfaces.Application.Processors;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Interfaces.Presentation.Status;
using TransferService.Application.Models.Entities;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.Devices;

namespace TransferService.Application.Processors
{
    /// <summary>
    /// This class represents the processor for uploading USB drive content.
    /// </summary>
    public class UsbDriveContentProcessor : IUsbDriveContentProcessor
    {
        private readonly ILogger<UsbDriveContentProcessor> _logger;
        private readonly IUsbDriveStructureValidator _usbDriveStructureValidator;
        private readonly IRecordingEventsProcessor _recordingEventProcessor;
        private readonly IPublicKeyProcessor _publicKeyProcessor;
        private readonly IStatusRequestsProcessor _statusRequestsProcessor;
        private readonly IConfigurationProcessor _configurationProcessor;
        private readonly IRegistrationProcessor _registrationProcessor;
        private readonly IStateCaptureProcessor _stateCaptureProcessor;
        private readonly IFirmwareProcessor _firmwareProcessor;
        private readonly IFirmwareCleaningProcessor _firmwareCleaningProcessor;
        private readonly IStatusTracker _statusTracker;
        private readonly ITransferableEntityScanner _entityScanner;
        /// <summary>
        /// Raised from the finally block, so subscribers hear of every call, including one that
        /// returned early for an invalid drive or ended with an exception.
        /// </summary>
        public event EventHandler OnUploadContentFinished;
        private readonly FirmwarePackageSavingConfiguration _firmwarePackageSavingConfiguration;
        private readonly ICertificateDateValidationService _certificateDateValidationService;

        /// <summary>
        /// Initializes a new instance of the <see cref="UsbDriveContentProcessor"/> class.
        /// </summary>
        /// <param name="logger">The logging service.</param>
        /// <param name="usbDriveStructureValidator">The USB drive validator.</param>
        /// <param name="recordingEventProcessor">The recording events processor.</param>
        /// <param name="statusTracker">The status tracker.</param>
        /// <param name="entityScanner">The entity scanner service.</param>
        /// <param name="publicKeyProcessor">The public keys processor.</param>
        /// <param name="statusRequestsProcessor">The status request processor.</param>
        /// <param name="configurationProcessor">The configuration processor.</param>
        /// <param name="registrationProcessor">The device registration processor.</param>
        /// <param name="stateCaptureProcessor">State capture processor.</param>
        /// <param name="firmwareProcessor">Firmware processor.</param>
        /// <param name="firmwareCleaningProcessor">Firmware cleaning processor.</param>
        /// <param name="firmwarePackageSavingConfiguration">The configuration for saving firmware packages.</param>
        /// <param name="certificateDateValidationService">Certificate date validation service</param>
        public UsbDriveContentProcessor(
            ILogger<UsbDriveContentProcessor> logger,
            IUsbDriveStructureValidator usbDriveStructureValidator,
            IRecordingEventsProcessor recordingEventProcessor,
            IStatusTracker statusTracker,
            ITransferableEntityScanner entityScanner,
            IPublicKeyProcessor publicKeyProcessor,
            IStatusRequestsProcessor statusRequestsProcessor,
            IConfigurationProcessor configurationProcessor,
            IRegistrationProcessor registrationProcessor,
            IStateCaptureProcessor stateCaptureProcessor,
            IFirmwareProcessor firmwareProcessor,
            IFirmwareCleaningProcessor firmwareCleaningProcessor,
            FirmwarePackageSavingConfiguration firmwarePackageSavingConfiguration,
            ICertificateDateValidationService certificateDateValidationService)
        {
            _logger = logger;
            _usbDriveStructureValidator = usbDriveStructureValidator;
            _recordingEventProcessor = recordingEventProcessor;
            _statusTracker = statusTracker;
            _entityScanner = entityScanner;
            _publicKeyProcessor = publicKeyProcessor;
            _statusRequestsProcessor = statusRequestsProcessor;
            _configurationProcessor = configurationProcessor;
            _registrationProcessor = registrationProcessor;
            _stateCaptureProcessor = stateCaptureProcessor;
            _firmwareProcessor = firmwareProcessor;
            _firmwareCleaningProcessor = firmwareCleaningProcessor;
            _firmwarePackageSavingConfiguration = firmwarePackageSavingConfiguration;
            _certificateDateValidationService = certificateDateValidationService;
        }

        /// <summary>
        /// Uploads the content of a USB drive.
        /// </summary>
        /// <param name="usbDrive">The USB drive to upload content from.</param>
        public async Task UploadContentAsync(UsbDriveInfo usbDrive)
        {
            try
            {
                // A drive without the expected structure returns here, but the finally block still
                // clears the cache, resets the tracker and raises the finished event.
                if (!_usbDriveStructureValidator.IsValid(usbDrive.DriveRoot))
                {
                    _logger.LogWarning("Drive {drive} does not contain device data.", usbDrive.DriveRoot);
                    return;
                }

                _logger.LogInformation("Processing content of {DriveRoot}", usbDrive.DriveRoot);

                _statusTracker.ResetCertificateStatus();

                // Paired with OnPlugOutUsb, which is called only in the catch block when the drive
                // has been removed.
                _certificateDateValidationService.OnPlugInUsb();

                // Scan USB
                var deviceDirectories = _entityScanner.GetDeviceDirectories(usbDrive.DriveRoot);
                // The registrations are scanned once, and this same list is passed to the
                // registration, key, officer, configuration and firmware steps.
                TransferableEntityList<DeviceRegistration>? devices =
                    await _entityScanner.GetDeviceRegistrationsAsync(deviceDirectories);
                var dvrPublicKeys = await _entityScanner.GetDvrPublicKeysAsync(deviceDirectories);
                // Recording events are sorted so critical ones come first, each group oldest
                // first; the null-conditional keeps a null scan result null.
                var recordingEvents = (await _entityScanner.GetRecordingEventsAsync(deviceDirectories))?
                    .OrderByPriority();
                var statusRequests =
                    await _entityScanner.GetStatusRequestsAsync(usbDrive.DriveRoot, deviceDirectories);
                var stateCaptures = await _entityScanner.GetStateCapturesAsync(deviceDirectories);

                // ??= keeps any totals already stored on this drive object, so a repeated call for
                // the same drive reuses the first total and the progress so far.
                usbDrive.TotalTransferSize ??= recordingEvents.GetTotalSize() + stateCaptures.GetTotalSize();
                usbDrive.AlreadyTransferred ??= 0m;

                _statusTracker.ResetProcessStatus();
                _statusTracker.TotalDevices = deviceDirectories.Count();
                // Assigned after ResetProcessStatus and before any processor runs, because state
                // capture processing reads CurrentUsbDrive to detect removal.
                _statusTracker.CurrentUsbDrive = usbDrive;

                // The processors run strictly one after another in this order, each awaited before
                // the next starts; registrations go first, and an exception from any of them skips
                // all later steps.
                await _registrationProcessor.UploadDeviceRegistrationsAsync(devices);
                await _publicKeyProcessor.UploadDvrPublicKeysAsync(dvrPublicKeys);
                await _recordingEventProcessor.UploadRecordingEventsAsync(recordingEvents);
                await _publicKeyProcessor.DownloadELPublicKeyAsync(devices, usbDrive.DriveRoot);
                await _statusRequestsProcessor.FulfillStatusRequestsAsync(statusRequests);
                await _stateCaptureProcessor.UploadStateCapturesAsync(stateCaptures);
                await _configurationProcessor.DownloadOfficersAsync(devices, usbDrive.DriveRoot);
                await _configurationProcessor.DownloadConfigurationAsync(devices, usbDrive.DriveRoot);

                // Firmware download and cleaning happen only when package saving is enabled in
                // configuration.
                if (_firmwarePackageSavingConfiguration.IsEnabled)
                {
                    await _firmwareProcessor.DownloadFirmwareAsync(devices, usbDrive.DriveRoot);
                    // The cleaning runs synchronously, so it completes before the finished event.
                    _firmwareCleaningProcessor.RemoveUnrelatedData(devices, usbDrive.DriveRoot);
                }

                _logger.LogInformation("Content transfer from and to drive {DriveRoot} has finished.",
                    usbDrive.DriveRoot);
            }
            catch (Exception e)
            {
                // Removal is checked before the exception type, so a transient error while the
                // drive is gone is logged as an abort and not rethrown.
                if (usbDrive.Disconnected)
                {
                    _logger.LogWarning(
                        "USB drive {drive} disconnected. The data transfer ended with abortion.",
                        usbDrive.DriveRoot);
                    _certificateDateValidationService.OnPlugOutUsb();
                }
                else if (e is TransientEcmAvailabilityErrorException)
                {
                    // Only the transient outage leaves this method as an exception, and the
                    // finally block still runs as it does.
                    throw;
                }
                else
                {
                    // Any other failure is logged and swallowed, so the caller sees a normal
                    // completion.
                    _logger.LogWarning(e, "Content upload from drive {DriveRoot} ended with an error.",
                        usbDrive.DriveRoot);
                }
            }
            finally
            {
                // Clear cache such that re-inserted USB drives are handled by our uploader service as
                // if we don't know anything about the device(s) that were (maybe) seen appear on the
                // drive these events are from before. That is important so we are triggering all
                // functions needed to check for newer public keys, officers, etc.
                DeviceMetadataInMemoryCache.Clear();

                // Reset before the event is raised, so its handlers run after the tracker and the
                // device cache have both been cleared.
                _statusTracker.ResetEverything();
                OnUploadContentFinished?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
