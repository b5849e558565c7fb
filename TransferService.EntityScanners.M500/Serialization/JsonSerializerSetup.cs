/*
 * Builds one JsonSerializerOptions with camelCase property names and case-insensitive name
 * matching, exposed read-only through CurrentSetup.
 */
using System.Text.Json;

namespace TransferService.EntityScanners.M500.Serialization;
public class JsonSerializerSetup
{
    public JsonSerializerOptions CurrentSetup { get; }

    public JsonSerializerSetup()
    {
        CurrentSetup = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true
        };
    }
}
