/*
 * Builds one StatusRequest per device from that device's status_request.json, listing each event
 * id together with the path of its status file. Status files are located under the root
 * directory's DVR folder by device serial, not inside the device directory itself. A device whose
 * file yields no events list, or an empty one, contributes nothing.
 */
using Microsoft.Extensions.Logging;
using System.Text.Json;
using TransferService.Application.Models;
using TransferService.Application.Models.TransferableEntities.Devices;
using TransferService.EntityScanners.M500.Constants;
using TransferService.EntityScanners.M500.Interfaces;
using TransferService.EntityScanners.M500.Models;

namespace TransferService.EntityScanners.M500;

internal class StatusRequestScanner : EntityScannerBase, IStatusRequestScanner
{
    public StatusRequestScanner(ILogger<StatusRequestScanner> logger) : base(logger)
    {
    }
    public async Task<List<StatusRequest>> FindStatusRequestsAsync(string rootDir, IEnumerable<DeviceDirectory> deviceDirectories)
    {
        _logger.LogInformation("Starting status request scanning process.");

        List<StatusRequest> statusRequests = new List<StatusRequest>();

        foreach (var deviceDirectory in deviceDirectories)
        {
            StatusRequestJsonContent jsonFile = await GetJsonContent<StatusRequestJsonContent>(deviceDirectory.Path, FileNames.StatusRequestJson);

            // A result without an Events list is skipped here; an empty Events list is dropped
            // later by the count check.
            if (jsonFile != null && jsonFile.Events != null)
            {
                StatusRequest request = new StatusRequest
                {
                    DeviceSerialNumber = deviceDirectory.SerialNumber,
                    Reids = new List<EventStatusRequest>()
                };

                foreach (var e in jsonFile.Events)
                {
                    // Colons become underscores in the file name, so Reid 'a:1' gives
                    // 'status_a_1.json.zip'.
                    string statusFileName = String.Format(FileNames.Status, e.Reid.Replace(":", "_"));
                    EventStatusRequest eventRequest = new EventStatusRequest
                    {
                        Reid = e.Reid.Replace("_", ":"),
                        StatusFilePath = System.IO.Path.Combine(rootDir, DirectoryNames.DvrDirectory, deviceDirectory.SerialNumber, statusFileName)
                    };
                    request.Reids.Add(eventRequest);
                }

                if (request.Reids.Count > 0)
                {
                    statusRequests.Add(request);
                }
            }
        }

        // Logs the total number of events across all requests, not the number of requests.
        _logger.LogInformation("{statusRequestsCount} status request(s) found from {deviceCount} device(s).", statusRequests.Sum(r => r.Reids.Count), deviceDirectories.Count());

        return statusRequests;
    }
}
