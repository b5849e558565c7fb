/*
 * Holds upload settings: a limit on parallel asset uploads, plus the retry count and delay for
 * asset status requests.
 */
using System;

namespace TransferService.Application.Configuration;

public class RecordingEventsUploadConfiguration
{
    public int MaxParallelAssetUploads { get; set; }
    public int GetAssetStatusMaxRetryAttempt { get; set; }
    public TimeSpan GetAssetStatusDelay { get; set; }
}
