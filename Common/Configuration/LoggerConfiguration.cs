/*
 * Holds optional log settings read from logconfig.json; LoggerFactory fills each null or empty
 * value with a default before building the logger.
 */
namespace Common.Configuration
{
    /// <summary>
    /// Configuration for service logs
    /// </summary>
    public sealed class LoggerConfiguration
    {
        public string FileOutputTemplate { get; init; }
        public string Path { get; init; }
        public double? RetainedDays { get; init; }
        public int? RetainedFileCount { get; init; }
        public long? SizeLimitBytes { get; init; }
        public bool? IsDebug { get; init; }
    }
}
