using Microsoft.Extensions.Logging;
using TransferService.Application.Exceptions;
using TransferService.Application.Interfaces.Presentation.Status;

namespace TransferService.Application.Processors
{
    /// <summary>
    /// Runs one device's step: its failure is logged and the next device goes on, while a
    /// transient failure or a removed drive stops the run.
    /// </summary>
    internal static class PerDeviceStep
    {
        internal static async Task RunAsync(IStatusTracker statusTracker, ILogger logger, string serialNumber, Func<Task> step)
        {
            try
            {
                await step();
            }
            catch (Exception e) when (e is not TransientEcmAvailabilityErrorException and not ProcessAbortedException)
            {
                if (statusTracker.CurrentUsbDrive.Disconnected)
                {
                    throw new ProcessAbortedException($"Removal of drive \"{statusTracker.CurrentUsbDrive.DriveRoot}\" detected.");
                }
                logger.LogWarning(e, "Processing device {serialNumber} failed.", serialNumber);
            }
        }
    }
}
