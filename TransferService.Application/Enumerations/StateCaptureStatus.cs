namespace TransferService.Application.Enumerations;

/// <summary>
/// All possible state capture statuses. Each status must be explicitly set.
/// </summary>
public enum StateCaptureStatus
{
    /// <summary>
    /// The state capture has not yet been uploaded to the DVR side
    /// </summary>
    Pending = 0,

    /// <summary>
    /// The state capture has been uploaded to the DVR side
    /// </summary>
    Staged = 1,

    /// <summary>
    /// The state capture is complete and transferred to the ECM
    /// </summary>
    Complete = 2,

    /// <summary>
    /// The state capture transfer to the ECM has failed
    /// </summary>
    Failed = 3,

    /// <summary>
    /// The state capture is missing
    /// </summary>
    Missing = 4,
}
