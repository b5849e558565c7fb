using System.Text.Json;
using System.Text.Json.Serialization;

namespace TransferService.Clients.Ecm.Serialization;

/// <summary>
/// <c>JsonSerializerOptions</c> for the ECM API's requests and responses.
/// </summary>
public class EcmApiJsonSerialzerOptions
{
    public JsonSerializerOptions CurrentSetup { get; }

    public EcmApiJsonSerialzerOptions()
    {
        CurrentSetup = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() }
        };
    }
}
