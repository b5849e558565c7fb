using System.Threading.Tasks;
using TransferService.Application.Models.TransferableEntities.Firmware;

namespace TransferService.Application.Interfaces.Infrastructure;

/// <summary>
/// Local storage containing firmware packages and their encryption keys
/// </summary>
public interface IFirmwareLocalStorage
{
    /// <summary>
    /// Checks whether a firmware package has been correctly downloaded and unarchived. If not, deletes the corrupted file.
    /// </summary>
    /// <param name="firmwareName">Name of a firmware package</param>
    /// <param name="checkSum">Firmware checksum</param>
    /// <returns>True if a firmware package has been correctly downloaded and unarchived, otherwise false</returns>
    Task<bool> CheckIfFirmwareIsCorrectlyDownloaded(string firmwareName, CheckSum checkSum);

    /// <summary>
    /// Copy a firmware package to the destination path
    /// </summary>
    /// <param name="firmwareName">Name of a firmware package</param>
    /// <param name="destinationPath">Where to save a firmware package</param>
    Task CopyFirmware(string firmwareName, string destinationPath);

    /// <summary>
    /// Get a path to the firmware package on the local storage.
    /// </summary>
    /// <param name="firmwareName">Name of a firmware package</param>
    /// <returns>Path to the firmware</returns>
    string GetFirmwareStorageFullPath(string firmwareName);

    /// <summary>
    /// Removes outdated firmware version and encryption key
    /// </summary>
    /// <param name="firmwareFullPath">Full path to the firmware file</param>
    void RemoveOutdatedFirmware(string firmwareFullPath);
}
