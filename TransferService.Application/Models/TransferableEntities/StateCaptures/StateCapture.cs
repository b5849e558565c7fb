namespace TransferService.Application.Models.TransferableEntities.StateCaptures;

/// <summary>
/// Represents the state of a device that can be transferred.
/// </summary>
public class StateCapture : TransferableEntityBase
{
    /// <summary>
    /// Index of the state capture in the USB drive. It's not unique, just supports
    /// getting key to mapping processing status dictionary.
    /// </summary>
    public int Index { get; set; }

    /// <summary>
    /// Name of the state capture set by the device.
    /// </summary>
    public string Identifier { get; set; }

    /// <summary>
    /// The SHA-256 driven hash of the state capture file.
    /// </summary>
    public string TransferHash { get; set; }

    /// <summary>
    /// Model that holds the state capture file metadata.
    /// </summary>
    public FileDescriptor FileDescriptor { get; set; }

    /// <summary>
    /// Gets the full path to save state capture status file.
    /// </summary>
    /// <returns>Full path to state capture status file.</returns>
    public string GetStatusFileFullPath()
    {
        // Takes the parent of the containing folder, e.g. X\Data\Dev\Caps gives X\Data\Dev.
        var directoryName = Path.GetDirectoryName(ContainingFolder);
        // Every "Data" in the parent path becomes "DVR", giving e.g.
        // X\DVR\Dev\status_state_capture_A1.json.zip.
        return Path.Join(directoryName!.Replace("Data", "DVR"), $"status_state_capture_{Identifier}.json.zip");
    }
    protected override decimal CalculateEntitySize() => this.FileDescriptor.Size;
}
