/*
 * Collects one public key entry for each device directory that holds both the key zip file and a
 * readable registration JSON. The public method walks the directories, and the private one appends
 * to a single shared list, so a device missing either file adds nothing.
 */
using TransferService.EntityScanners.M500.Interfaces;
using TransferService.Application.Models.TransferableEntities.Devices;
using TransferService.Application.Models.TransferableEntities;
using TransferService.EntityScanners.M500.Extensions;
using TransferService.Application.Models.TransferableEntities.PublicKeys;
using Microsoft.Extensions.Logging;
using Constants = TransferService.EntityScanners.M500.Constants;

namespace TransferService.EntityScanners.M500;

internal class DvrPublicKeyScanner(ILogger<DvrPublicKeyScanner> logger)
    : EntityScannerBase(logger), IDvrPublicKeyScanner
{
    public async Task<TransferableEntityList<DvrPublicKey>> FindDvrPublicKeysAsync(
        IEnumerable<DeviceDirectory> deviceDirectories)
    {
        _logger.LogInformation("Starting DVR public keys scanning process.");

        var publicKeys = new TransferableEntityList<DvrPublicKey>();
        foreach (var deviceDir in deviceDirectories)
        {
            await ScanDvrPublicKeysAsync(deviceDir.Path, publicKeys);
        }

        // The key count can be lower than the device count, since each device contributes zero or
        // one key.
        _logger.LogInformation("{keysCount} DVR public key(s) found from {deviceCount} device(s).",
            publicKeys.Count, deviceDirectories.Count());

        return publicKeys;
    }

    /// <summary>
    /// Appends into the caller's list instead of returning, so results accumulate across devices.
    /// </summary>
    private async Task ScanDvrPublicKeysAsync(string deviceDirectory, TransferableEntityList<DvrPublicKey> dvrPublicKeys)
    {
        string dvrPublicKeyZipPath = Path.Combine(deviceDirectory, Constants.FileNames.DvrPublicKeyZip);
        var publicKeyFileInfo = new FileInfo(dvrPublicKeyZipPath);

        // The registration is read even when the zip is absent; it supplies the serial number, so
        // the key's serial comes from registration content, not the folder name.
        var registration = await GetJsonContent<DeviceRegistration>(deviceDirectory, Constants.FileNames.RegistrationJson);

        if (publicKeyFileInfo.Exists && registration is not null)
        {
            decimal fileSizeInKiloBytes = publicKeyFileInfo.GetFileSizeInKilobytes();
            var dvrPublicKey = new DvrPublicKey
            {
                ContainingFolder = deviceDirectory,
                DeviceSerial = registration.SerialNumber,
                FileDescriptor = new FileDescriptor(fileSizeInKiloBytes, dvrPublicKeyZipPath)
            };

            dvrPublicKeys.Add(dvrPublicKey);
        }
    }
}
