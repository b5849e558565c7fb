/*
 * Supplies the shared JSON reading used by the scanners: a file is located, deserialized with the
 * configured options, and any failure becomes null.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using TransferService.EntityScanners.M500.Serialization;

namespace TransferService.EntityScanners.M500;

internal abstract class EntityScannerBase(ILogger logger, JsonSerializerSetup? serializer = null)
{
    protected readonly ILogger _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    protected readonly JsonSerializerSetup _jsonSetup = serializer ?? new();

    /// <summary>
    /// Returns null without logging when the file is absent, so callers see a missing file and an
    /// unreadable one alike.
    /// </summary>
    protected async Task<T?> GetJsonContent<T>(string directory, string fileName) where T : class
    {
        var filePath = Path.Combine(directory, fileName);
        if (!File.Exists(filePath))
        {
            return null;
        }

        return await DeserializeFileContent<T>(filePath);
    }

    protected async Task<T?> DeserializeFileContent<T>(string filePath) where T : class
    {
        try
        {
            // await using disposes the stream before the result reaches the caller; a JSON literal
            // null also yields null.
            await using var fileStream = File.OpenRead(filePath);
            return await JsonSerializer.DeserializeAsync<T>(fileStream, _jsonSetup.CurrentSetup);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unable to parse the content of {filePath} file.", filePath);
        }

        return null;
    }
}
