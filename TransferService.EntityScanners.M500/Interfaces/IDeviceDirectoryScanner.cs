/*
 * Contract for listing the device directories found under a given root folder.
 */
using TransferService.Application.Models.TransferableEntities.Devices;

namespace TransferService.EntityScanners.M500.Interfaces;

public interface IDeviceDirectoryScanner
{
    public IEnumerable<DeviceDirectory> GetDeviceDirectories(string rootFolder);
}
