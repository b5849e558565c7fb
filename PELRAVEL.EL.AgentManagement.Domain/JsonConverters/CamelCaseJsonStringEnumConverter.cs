/*
 * Enum converter that writes camel-case names, for example Active as "active", and still reads
 * plain numbers such as 2 on input.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PELRAVEL.EL.AgentManagement.Domain.JsonConverters;

public class CamelCaseJsonStringEnumConverter<TEnum> : JsonStringEnumConverter<TEnum>
    where TEnum : struct, Enum
{
    public CamelCaseJsonStringEnumConverter() : base(namingPolicy: JsonNamingPolicy.CamelCase, allowIntegerValues: true)
    {
    }
}
