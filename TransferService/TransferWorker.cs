using System.Threading.Channels;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using TransferService.Application.Configuration;
using TransferService.Application.Exceptions;
using TransferService.Application.Interfaces.Application.Processors;
using TransferService.Application.Interfaces.Application.Trackers;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Models.Entities;
using TransferService.Presentation;

namespace TransferService;

/// <summary>
/// The service's work: starts the trackers, the UI pipes and the USB monitor, then runs the
/// plugged-in drives one at a time.
/// </summary>
public class TransferWorker(
    ILogger<TransferWorker> logger,
    ICertificateDateValidationService certificateDateValidationService,
    IEcmAvailabilityTracker ecmAvailabilityTracker,
    EcmAvailabilityTrackerConfiguration ecmAvailabilityTrackerConfiguration,
    IUiStatusProvider uiStatusProvider,
    IUiUpdaterPipe uiUpdaterPipe,
    IUiWatchdog uiWatchdog,
    IUsbDriveMonitor usbDriveMonitor,
    IUsbDriveContentProcessor usbDriveContentProcessor) : BackgroundService
{
    /// <summary>
    /// Unbounded, so the monitor's event handler never waits or drops a drive when a transfer is
    /// running.
    /// </summary>
    private readonly Channel<UsbDriveInfo> _drives = Channel.CreateUnbounded<UsbDriveInfo>();

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // All background loops start before any drive is accepted.
        certificateDateValidationService.OnStart();
        ecmAvailabilityTracker.Start(stoppingToken);
        uiStatusProvider.StartTransferSpeedLoop(stoppingToken);
        uiUpdaterPipe.Start(stoppingToken);
        uiWatchdog.Start(stoppingToken);

        // The handler is attached before Start, so a drive reported as soon as monitoring begins
        // is still queued.
        usbDriveMonitor.DriveConnected += (_, drive) => _drives.Writer.TryWrite(drive);
        usbDriveMonitor.Start();

        // Drives run one at a time in arrival order; stopping cancels the read and ends this loop.
        await foreach (var drive in _drives.Reader.ReadAllAsync(stoppingToken))
        {
            await ProcessDriveAsync(drive, stoppingToken);
        }
    }

    /// <summary>
    /// While the ECM is unavailable the drive waits; once it is back the same drive object runs
    /// again, unless the drive was removed meanwhile.
    /// </summary>
    private async Task ProcessDriveAsync(UsbDriveInfo drive, CancellationToken stoppingToken)
    {
        while (true)
        {
            try
            {
                await usbDriveContentProcessor.UploadContentAsync(drive);
                return;
            }
            catch (TransientEcmAvailabilityErrorException e)
            {
                logger.LogWarning(e, "ECM is unavailable; drive {drive} waits for it.", drive.DriveRoot);
            }

            do
            {
                // A cancelled delay throws OperationCanceledException, which ends ExecuteAsync
                // while the drive is still waiting.
                await Task.Delay(ecmAvailabilityTrackerConfiguration.DelayDuration, stoppingToken);
            } while (!ecmAvailabilityTracker.IsConnected && !drive.Disconnected);

            if (drive.Disconnected)
            {
                logger.LogWarning("Drive {drive} was removed while waiting for the ECM.", drive.DriveRoot);
                return;
            }
        }
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        // Monitoring stops first; base.StopAsync then cancels stoppingToken and waits for
        // ExecuteAsync to finish.
        usbDriveMonitor.Stop();
        await base.StopAsync(cancellationToken);
    }
}
