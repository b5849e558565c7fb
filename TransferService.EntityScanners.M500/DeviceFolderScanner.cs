/*
 * Turns each subfolder of the root's data directory into a device directory whose serial number is
 * the subfolder's name.
 */
using TransferService.Application.Models.TransferableEntities.Devices;
using TransferService.EntityScanners.M500.Interfaces;
using Constants = TransferService.EntityScanners.M500.Constants;

namespace TransferService.EntityScanners.M500;

internal class DeviceFolderScanner : IDeviceDirectoryScanner
{
    public IEnumerable<DeviceDirectory> GetDeviceDirectories(string rootDirectory)
    {
        string dataDirectory = Path.Combine(rootDirectory, Constants.DirectoryNames.DataDirectory);
        // The folder list is read immediately, but Select is deferred, so each enumeration of the
        // result builds fresh objects.
        return Directory.GetDirectories(dataDirectory).Select(p => new DeviceDirectory
        {
            Path = p,
            SerialNumber = Path.GetFileName(p)
        });
    }
}
