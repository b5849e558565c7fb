/*
 * Serialises enum values as camelCase strings, so RedactiveAgent becomes redactiveAgent. The
 * parameterless constructor lets JsonConverter attributes name this type.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PELRAVEL.EL.AgentRegistration.Cli.Converters;

[ExcludeFromCodeCoverage]
public class CaseConverter<TEnum> : JsonStringEnumConverter<TEnum>
    where TEnum : struct, Enum
{
    public CaseConverter()
        : base(JsonNamingPolicy.CamelCase)
    {
    }
}
