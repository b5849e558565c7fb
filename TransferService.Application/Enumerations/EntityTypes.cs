namespace TransferService.Application.Enumerations;

/// <summary>
/// Represents the types of transferable entities that indicate their type for the statuses tracker
/// </summary>
public enum EntityTypes
{
    /// <summary>
    /// Tags entities for the status tracker. Only recording events and state captures are tracked.
    /// </summary>
    RecordingEvent,
    StateCapture,
}
