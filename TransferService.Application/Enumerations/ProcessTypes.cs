namespace TransferService.Application.Enumerations;

/// <summary>
/// The possible process types we can undergo
/// </summary>
public enum ProcessTypes
{
    /// <summary>
    /// Nothing is currently being done
    /// </summary>
    Idle,

    /// <summary>
    /// Uploading data to the ECM
    /// </summary>
    Upload,

    /// <summary>
    /// Downloading updated files from the ECM
    /// </summary>
    Download
}
