/*
 * Contract for collecting device registrations from a set of device directories into one
 * transferable entity list, asynchronously.
 */
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.Devices;

namespace TransferService.EntityScanners.M500.Interfaces;

public interface IDeviceRegistrationScanner
{
    Task<TransferableEntityList<DeviceRegistration>> FindDeviceRegistrationsAsync(IEnumerable<DeviceDirectory> deviceDirectories);
}
