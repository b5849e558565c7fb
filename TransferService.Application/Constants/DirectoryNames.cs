namespace TransferService.Application.Constants;

/// <summary>
/// The names of directories we support
/// </summary>
public static class DirectoryNames
{
    /// <summary>
    /// The 'Data' root directory
    /// </summary>
    public const string Data = "Data";

    /// <summary>
    /// The 'Evidence Library' directory name
    /// </summary>
    public const string EvidenceLibrary = "Evidence Library";

    /// <summary>
    /// The 'DVR' directory
    /// </summary>
    public const string Dvr = "DVR";

    /// <summary>
    /// The 'DVR_*' directory prefix
    /// </summary>
    public const string DvrPrefix = "DVR_";

    /// <summary>
    /// The 'recordingEvents' directory
    /// </summary>
    public const string RecordingEvents = "recordingEvents";

    /// <summary>
    /// The 'metrics' directory name
    /// </summary>
    public const string Metrics = "metrics";

    /// <summary>
    /// The 'stateCaptures' directory name
    /// </summary>
    public const string StateCaptures = "stateCaptures";

    /// <summary>
    /// The 'Configurations' root directory
    /// </summary>
    public const string Configurations = "Configurations";

    /// <summary>
    /// The service data directory name
    /// </summary>
    public const string ServiceProgramData = @"Pritatro Solutions\USB Drive Transfer Agent";

    /// <summary>
    /// The 'Firmware' directory name
    /// </summary>
    public const string Firmware = "Firmware";
}
