namespace TransferService.Application.Constants;

/// <summary>
/// The names of files we support
/// </summary>
public static class FileNames
{
    /// <summary>
    /// The 'contents.json' file
    /// </summary>
    public const string Contents = "contents.json";

    /// <summary>
    /// The 'files.json' file
    /// </summary>
    public const string Files = "files.json";

    /// <summary>
    /// The 'status_*.json' file
    /// </summary>
    public const string Status = "status_{0}.json.zip";

    /// <summary>
    /// The name of officer list archive file
    /// </summary>
    public const string OfficerListZip = "officerList.zip";

    /// <summary>
    /// Name of the archive file which contains the public key of evidence libarary
    /// </summary>
    public const string ELPublicKeyZip = "elPublicKey.zip";

    /// <summary>
    /// The name of configuration archive file
    /// </summary>
    public const string ConfigZip = "config.zip";

    /// <summary>
    /// The name of status state capture file saved in 'stateCaptures' folder
    /// </summary>
    public const string StatusStateCapture = "status_state_capture_{0}.json.zip";

    /// <summary>
    /// The filename for firmware
    /// </summary>
    public const string FirmwareFileName = "M500-main-2_{0}{1}.crypt";

    /// <summary>
    /// The name of firmware encryption key archive
    /// </summary>
    public const string FirmwareEncryptionKeyFileName = "M500-main-2_{0}.zip";
}
