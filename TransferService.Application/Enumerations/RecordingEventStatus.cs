namespace TransferService.Application.Enumerations;

/// <summary>
/// All possible event statuses
/// </summary>
public enum RecordingEventStatus
{
    /// <summary>
    /// The recording event is still incomplete and still be be prepped.
    /// </summary>
    Incomplete = 0,

    /// <summary>
    /// The recording event is complete and should be transferred to the ECM.
    /// </summary>
    Complete = 1
}
