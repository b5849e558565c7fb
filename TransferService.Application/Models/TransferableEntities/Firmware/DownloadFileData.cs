namespace TransferService.Application.Models.TransferableEntities.Firmware;

/// <summary>
/// The data model for the file to be saved.
/// </summary>
public class DownloadFileData
{
    /// <summary>
    /// Url to be downloaded
    /// </summary>
    public Uri DownloadUri { get; set; }

    /// <summary>
    /// Full path to save the downloaded file
    /// </summary>
    public string FullPathToSave { get; set; }

    /// <summary>
    /// Checksum of the file that will be included in the usb drive content if it was not already downloaded before
    /// </summary>
    public CheckSum ExpectedCheckSum { get; set; }
    /// <summary>
    /// Serial number of the device the downloaded file belongs to.
    /// </summary>
    public string DeviceSerialNumber { get; set; }

    /// <summary>
    /// the root that files are saved into
    /// </summary>
    public string RootPath { get; set; }

    /// <summary>
    /// size of the file to be download.
    /// </summary>
    public ulong FileSize { get; set; }
}
