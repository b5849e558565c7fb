namespace TransferService.Application.Enumerations;

/// <summary>
/// The upload status of a particular asset file
/// </summary>
public enum UploadStatus
{
    /// <summary>
    /// File is pending upload to the server
    /// </summary>
    Pending,

    /// <summary>
    /// File is being uploaded to the server
    /// </summary>
    Uploading,

    /// <summary>
    /// File has been successfully uploaded to the server
    /// </summary>
    Uploaded,

    /// <summary>
    /// File has encountered an error while being uploaded
    /// </summary>
    Error,

    /// <summary>
    /// File upload is suspended indefinitely
    /// </summary>
    Suspended,

    /// <summary>
    /// File upload has been aborted and cannot be resumed
    /// </summary>
    Aborted
}
