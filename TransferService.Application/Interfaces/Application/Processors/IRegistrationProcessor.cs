using System.Threading.Tasks;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.Devices;

namespace TransferService.Application.Interfaces.Application.Processors;

/// <summary>
/// Registration should happen before other per-device uploads, which may need device ids from the
/// server.
/// </summary>
public interface IRegistrationProcessor
{
    /// <summary>
    /// Upload device registrations to the ECM
    /// </summary>
    /// <param name="devices"></param>
    /// <returns></returns>
    Task UploadDeviceRegistrationsAsync(TransferableEntityList<DeviceRegistration> devices);
}
