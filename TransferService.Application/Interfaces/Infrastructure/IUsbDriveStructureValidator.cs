namespace TransferService.Application.Interfaces.Infrastructure;

/// <summary>
/// Validates a directory based on the expected structure of a usb drive
/// </summary>
public interface IUsbDriveStructureValidator
{
    /// <summary>
    /// Checks whether a specified directory is valid based on expected usb drive structure
    /// </summary>
    /// <param name="root">The root directory to validate</param>
    /// <returns>True if valid, otherwise false</returns>
    bool IsValid(string root);
}
