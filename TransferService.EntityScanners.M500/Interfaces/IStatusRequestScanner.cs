/*
 * Contract for building per-device status requests; the root directory is used to locate the
 * status files.
 */
using TransferService.Application.Models;
using TransferService.Application.Models.TransferableEntities.Devices;

namespace TransferService.EntityScanners.M500.Interfaces;
public interface IStatusRequestScanner
{
    Task<List<StatusRequest>> FindStatusRequestsAsync(string rootDirectory, IEnumerable<DeviceDirectory> deviceDirectories);
}
