namespace TransferService.Application.Models.TransferableEntities.Firmware;

/// <summary>
/// Download information for an encrypted firmware package and its key.
/// </summary>
public class EncryptedFirmwareData
{
    public string FileName { get; set; }
    /// <summary>
    /// Unsigned size, matching the size field of DownloadFileData.
    /// </summary>
    public ulong FileSize { get; set; }
    public CheckSum CheckSum { get; set; }
    
    /// <summary>
    /// Uri used to request the download of the encrypted firmware
    /// </summary>
    public Uri GetEncryptedFirmwarePackageUrl { get; set; }
    
    /// <summary>
    /// Uri used to request the download of the encrypted firmware key
    /// </summary>
    public Uri GetEncryptedFirmwareKeyUrl { get; set; }
}
