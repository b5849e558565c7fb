namespace TransferService.Application.Models.TransferableEntities.RecordingEvents;

/// <summary>
/// Represents a recorded event.
/// </summary>
public class RecordingEvent : TransferableEntityBase, IComparable<RecordingEvent>
{
    /// <summary>
    /// Default file number for metadata: 1
    /// </summary>
    public const int DefaultMetadataFileNumber = 1;

    /// <summary>
    /// Unique identifier of the recording event.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// IAS identifier.
    /// </summary>
    public string Reid { get; set; }

    /// <summary>
    /// Assets of the recording event.
    /// </summary>
    public List<RecordingEventAsset> Assets { get; set; }

    /// <summary>
    /// The metadata file of the recording event.
    /// </summary>
    public FileDescriptor MetadataFile { get; set; }

    /// <summary>
    /// The SHA-256 driven hash of the asset file.
    /// </summary>
    public string MetadataTransferHash { get; set; }

    /// <summary>
    /// Indicates whether the event is critical.
    /// </summary>
    public bool IsCritical { get; set; }

    /// <summary>
    /// The priority of transfer, by default critical events are hte first one to be uploaded.
    /// </summary>
    public int? Priority { get; set; }

    /// <summary>
    /// Creation date of the file.
    /// </summary>
    public DateTime CreationTime { get; set; }

    /// <summary>
    /// Gets the full path to save recording status file.
    /// </summary>
    /// <returns>Full path to recording status file.</returns>
    public string GetStatusFileFullPath()
    {
        // The status file sits two levels above the containing folder.
        var directoryName = Path.GetDirectoryName(path: ContainingFolder);
        // Colons in the identifier become underscores, e.g. a:b gives status_a_b.json.zip.
        return Path.Join(Path.GetDirectoryName(directoryName)!.Replace("Data", "DVR"), $"status_{Reid.Replace(":", "_")}.json.zip");
    }

    /// <summary>
    /// Critical events sort before non-critical ones; within each group older creation times come
    /// first.
    /// </summary>
    public int CompareTo(RecordingEvent? other)
    {
        // A null argument throws here because other is dereferenced without a check.
        if (other.IsCritical && IsCritical)
        {
            return CreationTime.CompareTo(other.CreationTime);
        }

        if (other.IsCritical)
        {
            return 1;
        }

        if (IsCritical)
        {
            return -1;
        }

        return CreationTime.CompareTo(other.CreationTime);
    }

    /// <summary>
    /// Missing assets or file descriptors count as zero size.
    /// </summary>
    protected override decimal CalculateEntitySize() => Assets?.Sum(a => a.FileDescriptor?.Size) ?? 0;
}
