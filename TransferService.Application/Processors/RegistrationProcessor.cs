/*
 * Registers the devices with the ECM one after another. After each upload it caches the device's
 * DeviceId under its serial number in DeviceMetadataInMemoryCache. The calls are not wrapped in
 * PerDeviceStep, so any failure, including a device left without a DeviceId after its upload,
 * stops the registration of the devices that follow. A null or empty list is logged and skipped.
 */
using Microsoft.Extensions.Logging;
using TransferService.Application.Cache;
using TransferService.Application.Interfaces.Application.Processors;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.Devices;

namespace TransferService.Application.Processors
{
    /// <summary>
    /// Registers each device with the ECM and caches the device id it gets under the serial
    /// number, where every later step reads it.
    /// </summary>
    public class RegistrationProcessor : IRegistrationProcessor
    {
        private readonly ILogger<RegistrationProcessor> _logger;
        private readonly IEcmClient _ecmClient;

        public RegistrationProcessor(ILogger<RegistrationProcessor> logger, IEcmClient ecmClient)
        {
            _logger = logger;
            _ecmClient = ecmClient;
        }

        public async Task UploadDeviceRegistrationsAsync(TransferableEntityList<DeviceRegistration>? devices)
        {
            if (devices == null || !devices.Any())
            {
                _logger.LogInformation("No device registrations found.");
                return;
            }

            foreach (var device in devices)
            {
                await _ecmClient.UploadRegistrationMetadataAsync(device);
                // Read after the upload. If DeviceId is still null, .Value throws
                // InvalidOperationException, and that device's id is not cached.
                DeviceMetadataInMemoryCache.TryAddDeviceId(device.SerialNumber, device.DeviceId!.Value);
            }

            _logger.LogInformation("Device registrations uploaded.");
        }
    }
}
