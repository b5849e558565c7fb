using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.Devices;

namespace TransferService.Application.Interfaces.Application.Processors;

/// <summary>
/// Runs synchronously despite the Async suffix. It removes firmware packages and keys that no
/// listed device needs.
/// </summary>
public interface IFirmwareCleaningProcessor
{
    /// <summary>
    /// Removes outdated firmware packages and their encryption keys from the local storage
    /// </summary>
    /// <param name="devices"></param>
    /// <param name="root"></param>
    void RemoveUnrelatedData(TransferableEntityList<DeviceRegistration> devices, string root);
}
