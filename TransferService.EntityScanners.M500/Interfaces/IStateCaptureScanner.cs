/*
 * Contract implemented by StateCaptureScanner: gather state captures from the given device
 * directories into one transferable entity list.
 */
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.Devices;
using TransferService.Application.Models.TransferableEntities.StateCaptures;

namespace TransferService.EntityScanners.M500.Interfaces;

public interface IStateCaptureScanner
{
    Task<TransferableEntityList<StateCapture>> FindStateCapturesAsync(IEnumerable<DeviceDirectory> deviceDirectories);
}
