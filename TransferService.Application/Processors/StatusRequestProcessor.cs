/*
 * Downloads the event status file for every event listed in the status requests read from a USB
 * drive, reporting progress per event. Requests are handled in order, and each event gets its own
 * progress tracker numbered across all requests. A failed download for one event is logged and
 * skipped. An abort, whether thrown or signalled by the tracker, and a transient cloud outage end
 * the whole run.
 */
using Microsoft.Extensions.Logging;

using TransferService.Application.Exceptions;
using TransferService.Application.Interfaces.Application.Processors;
using TransferService.Application.Interfaces.Application.Trackers;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Models;

namespace TransferService.Application.Processors
{
    public class StatusRequestProcessor : IStatusRequestsProcessor
    {
        private readonly ILogger<StatusRequestProcessor> _logger;
        private readonly IEcmClient _ecmClient;
        private readonly IProgressTrackerFactory _trackerFactory;

        public StatusRequestProcessor(ILogger<StatusRequestProcessor> logger, IEcmClient ecmClient,
            IProgressTrackerFactory progressTrackerFactory)
        {
            _logger = logger;
            _ecmClient = ecmClient;
            _trackerFactory = progressTrackerFactory;
        }

        /// <summary>
        /// Fulfills the given status requests.
        /// </summary>
        /// <param name="statusRequests">The status requests.</param>
        public async Task FulfillStatusRequestsAsync(List<StatusRequest>? statusRequests)
        {
            if (statusRequests == null || !statusRequests.Any())
            {
                _logger.LogInformation("No status requests found.");
                return;
            }

            _logger.LogInformation("Fulfilling status requests.");
            // Total across all requests, e.g. requests with 2 and 3 events give 5, and the
            // trackers are numbered 1 to 5 in order.
            var totalQty = statusRequests.Sum(sr => sr.Reids.Count);
            var currentNumber = 0;
            foreach (StatusRequest statusRequest in statusRequests)
            {
                foreach (EventStatusRequest eventStatusRequest in statusRequest.Reids)
                {
                    var progressTracker =
                        _trackerFactory.CreateEventStatusProgressTracker(totalQty, ++currentNumber);

                    try
                    {
                        await _ecmClient.DownloadEventStatusFileAsync(eventStatusRequest.Reid, eventStatusRequest.StatusFilePath,
                            statusRequest.DeviceSerialNumber,
                            progressTracker, true);
                    }
                    catch (ProcessAbortedException)
                    {
                        // Abort exceptions pass through untouched so the caller stops the whole
                        // transfer.
                        throw;
                    }
                    catch (Exception e) when (e is not TransientEcmAvailabilityErrorException)
                    {
                        // Reached for any other failure except the transient outage, which the
                        // filter leaves to propagate; the loop then moves on to the next event.
                        _logger.LogWarning(e, "Downloading event status file failed for device {serialNumber}",
                            statusRequest.DeviceSerialNumber);
                    }

                    // Checked after every event, including one whose download failed, so an abort
                    // reported only through the tracker still stops the remaining events.
                    if (progressTracker.ProcessAborted)
                    {
                        throw new ProcessAbortedException("Status request processing aborted.");
                    }
                }
            }

            _logger.LogInformation("The status request process has finished.");
        }
    }
}
