/*
 * Upload state of an event or state capture; unset fields read Pending.
 */
namespace Common.Contracts
{
    public enum UploadStatus
    {
        Pending,
        Uploading,
        Uploaded,
        Error,
        Suspended,
        Aborted
    }
}
