using System.Threading.Tasks;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.Devices;

namespace TransferService.Application.Interfaces.Application.Processors;

/// <summary>
/// Fetches the latest firmware and its encryption key for each listed device and writes them under
/// the root.
/// </summary>
public interface IFirmwareProcessor
{
    /// <summary>
    /// Download the latest firmware package and its encryption key
    /// </summary>
    /// <param name="devices"></param>
    /// <param name="root"></param>
    /// <returns></returns>
    Task DownloadFirmwareAsync(TransferableEntityList<DeviceRegistration> devices, string root);
}
