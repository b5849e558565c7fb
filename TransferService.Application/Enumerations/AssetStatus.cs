namespace TransferService.Application.Enumerations;

/// <summary>
/// The real-time status of a particular asset.
/// </summary>
public enum AssetStatus
{
    /// <summary>
    /// The asset is not fully uploaded.
    /// </summary>
    Incomplete,

    /// <summary>
    /// The asset is uploaded.
    /// </summary>
    Complete,

    /// <summary>
    /// The asset is uploaded and analysis is still running.
    /// </summary>
    Verifying,

    /// <summary>
    /// The asset is uploaded, but is unverifiable.
    /// </summary>
    ConditionallyAccepted,

    /// <summary>
    /// The asset is rejected.
    /// </summary>
    Failed,

    /// <summary>
    /// The asset is send to EL API.
    /// </summary>
    SentToExternalApi,

    /// <summary>
    /// The asset is missing.
    /// </summary>
    Missing
}
