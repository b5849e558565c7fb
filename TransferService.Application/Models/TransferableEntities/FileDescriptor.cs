namespace TransferService.Application.Models.TransferableEntities;

/// <summary>
/// Holds metadata for file upload.
/// </summary>
public class FileDescriptor
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FileDescriptor"/> class.
    /// </summary>
    /// <param name="size">File size in KB.</param>
    /// <param name="fullPath">Full path of the file.</param>
    public FileDescriptor(decimal size, string fullPath)
    {
        // Size is in kilobytes, as passed in; no conversion is done.
        Size = size;
        FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
        // Name is the last path segment including extension, e.g. a path ending in cap.bin gives
        // cap.bin.
        Name = Path.GetFileName(fullPath);
    }

    /// <summary>
    /// Gets file size in KB.
    /// </summary>
    public decimal Size { get; private set; }

    /// <summary>
    /// Gets the full path of the file.
    /// </summary>
    public string FullPath { get; private set; }

    /// <summary>
    /// Gets the name of the file.
    /// </summary>
    public string Name { get; private set; }
}
