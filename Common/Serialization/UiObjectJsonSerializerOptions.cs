using System.Text.Json;
using System.Text.Json.Serialization;

namespace Common.Serialization;

/// <summary>
/// <c>JsonSerializerOptions</c> to use when serializing UI data to/from json.
/// </summary>
public class UiObjectJsonSerializerOptions
{
    /// <summary>
    /// Gets the user interface object serializer options.
    /// </summary>
    public JsonSerializerOptions CurrentSetup { get; }

    /// <summary>
    /// Both ends of the pipe must use these options, or the property names and enum values will not
    /// match when read back.
    /// </summary>
    public UiObjectJsonSerializerOptions()
    {
        // Enums are written as their names, so reordering enum members does not change the JSON,
        // but renaming one does.
        CurrentSetup = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = { new JsonStringEnumConverter() }
        };
    }
}
