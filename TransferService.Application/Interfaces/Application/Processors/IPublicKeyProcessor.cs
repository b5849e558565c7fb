/*
 * Declares two asynchronous public key operations: uploading a list of DVR public keys, and
 * downloading the EL public key for registered devices into a root path.
 */
using System.Threading.Tasks;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.Devices;
using TransferService.Application.Models.TransferableEntities.PublicKeys;

namespace TransferService.Application.Interfaces.Application.Processors;

public interface IPublicKeyProcessor
{
    Task UploadDvrPublicKeysAsync(TransferableEntityList<DvrPublicKey> publicKeys);
    Task DownloadELPublicKeyAsync(TransferableEntityList<DeviceRegistration> devices, string root);
}
