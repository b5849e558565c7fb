using System.Threading.Tasks;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.Devices;

namespace TransferService.Application.Interfaces.Application.Processors;

/// <summary>
/// Both downloads run per registered device and write archives under the given root, which is
/// expected to be the USB drive root.
/// </summary>
public interface IConfigurationProcessor
{
    /// <summary>
    /// Download officer lists from ECM
    /// </summary>
    /// <param name="devices"></param>
    /// <param name="root"></param>
    Task DownloadOfficersAsync(TransferableEntityList<DeviceRegistration> devices, string root);

    /// <summary>
    /// Downloads configuration from ECM
    /// </summary>
    /// <param name="devices"></param>
    /// <param name="root"></param>
    /// <returns></returns>
    Task DownloadConfigurationAsync(TransferableEntityList<DeviceRegistration> devices, string root);
}
