namespace TransferService.Application.Models.TransferableEntities.Devices;

/// <summary>
/// The model of a directory containing serial number
/// </summary>
public class DeviceDirectory
{
    /// <summary>
    /// Full path to the directory
    /// </summary>
    public string Path { get; set; }
    /// <summary>
    /// Serial number of the device
    /// </summary>
    public string SerialNumber { get; set; }
}
