/*
 * Reads the registration JSON from each device directory and keeps every one that exists and
 * parses. It then logs how many were found against how many devices were scanned.
 */
using TransferService.Application.Models.TransferableEntities.Devices;
using TransferService.Application.Models.TransferableEntities;
using TransferService.EntityScanners.M500.Interfaces;
using Microsoft.Extensions.Logging;
using Constants = TransferService.EntityScanners.M500.Constants;

namespace TransferService.EntityScanners.M500;

internal class DeviceRegistrationScanner(ILogger<DeviceRegistrationScanner> logger)
    : EntityScannerBase(logger), IDeviceRegistrationScanner
{
    public async Task<TransferableEntityList<DeviceRegistration>> FindDeviceRegistrationsAsync(
        IEnumerable<DeviceDirectory> deviceDirectories)
    {
        _logger.LogInformation("Starting device registration scanning process.");

        TransferableEntityList<DeviceRegistration> registrations = new();

        foreach (var deviceDir in deviceDirectories)
        {
            // Null means the file was missing or failed to parse (the base class logs only the
            // parse failure), so that device is skipped.
            var deviceRegistration = await GetJsonContent<DeviceRegistration>(deviceDir.Path, Constants.FileNames.RegistrationJson);
            if (deviceRegistration is not null)
            {
                registrations.Add(deviceRegistration);
            }
        }

        // The device sequence is enumerated a second time here just to count it.
        _logger.LogInformation("{registrationsCount} device registration(s) found from {deviceCount} device(s).",
            registrations.Count, deviceDirectories.Count());

        return registrations;
    }
}
