/*
 * Contract for gathering DVR public keys from the given device directories, returned
 * asynchronously as a single transferable entity list.
 */
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.Devices;
using TransferService.Application.Models.TransferableEntities.PublicKeys;

namespace TransferService.EntityScanners.M500.Interfaces;

public interface IDvrPublicKeyScanner
{
    Task<TransferableEntityList<DvrPublicKey>> FindDvrPublicKeysAsync(IEnumerable<DeviceDirectory> deviceDirectories);
}
