/*
 * Folder names that the scanners join onto device and root directory paths.
 */
namespace TransferService.EntityScanners.M500.Constants;

internal static class DirectoryNames
{
    internal static string DataDirectory = "Data";
    internal static string RecordingEventsDirectory = "recordingEvents";
    internal static string StateCapturesDirectory = "stateCaptures";
    internal static string DvrDirectory = "DVR";
}
