using TransferService.Application.Enumerations;

namespace TransferService.Application.Models.TransferableEntities.RecordingEvents;

/// <summary>
/// Represents an asset of a recording event.
/// </summary>
public class RecordingEventAsset
{
    /// <summary>
    /// Unique identifier of the asset that has been created in the cloud.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// The SHA-256 driven hash of the asset file.
    /// </summary>
    public string TransferHash { get; set; }

    /// <summary>
    /// Model that holds the asset file metadata.
    /// </summary>
    public FileDescriptor FileDescriptor { get; set; }

    /// <summary>
    /// Index of the asset.
    /// </summary>
    public int Index { get; set; }

    /// <summary>
    /// Status of the asset regarding the transfer operation.
    /// </summary>
    public AssetStatus Status { get; set; }
}
