/*
 * Kinds of item a ProcessStatus reports as currently being processed.
 */
namespace Common.Contracts
{
    public enum EntityType
    {
        RecordingEvent,
        RecordingEventStatus,
        StateCapture,
        StateCaptureStatus,
        Firmware
    }
}
