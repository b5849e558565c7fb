/*
 * Agent lifecycle states, held in a byte and serialized to JSON as camel-case names by the shared
 * converter.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using PELRAVEL.EL.AgentManagement.Domain.JsonConverters;

namespace PELRAVEL.EL.AgentManagement.Domain.Enums;

[JsonConverter(typeof(CamelCaseJsonStringEnumConverter<AgentStatus>))]
public enum AgentStatus : byte
{
    /// <summary>
    /// Zero value, so a status that is never set reads as Unknown.
    /// </summary>
    Unknown = 0,
    [EnumMember(Value = @"Pending")]
    Pending = 1,
    [EnumMember(Value = @"Active")]
    Active = 2,
    [EnumMember(Value = @"Revoked")]
    Revoked = 3
}
