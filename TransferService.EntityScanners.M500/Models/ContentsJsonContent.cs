/*
 * Shape of contents.json: recording event entries, and the state capture relative paths that
 * StateCaptureScanner matches against files.json.
 */
namespace TransferService.EntityScanners.M500.Models;

internal class ContentsJsonContent
{
    public List<RecordingEventEntry>? Events { get; set; }
    public List<string>? StateCaptures { get; set; }
}

internal class RecordingEventEntry
{
    public string Reid { get; set; } = null!;
    public bool Critical { get; set; }
    public int? UploadPriority { get; set; }
}
