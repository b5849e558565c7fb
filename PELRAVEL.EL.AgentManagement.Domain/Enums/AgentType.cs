/*
 * Kinds of agent, held in a byte and written to JSON as camel-case names, for example
 * UsbTransferAgent as usbTransferAgent.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using PELRAVEL.EL.AgentManagement.Domain.JsonConverters;

namespace PELRAVEL.EL.AgentManagement.Domain.Enums;

[JsonConverter(typeof(CamelCaseJsonStringEnumConverter<AgentType>))]
public enum AgentType : byte
{
    /// <summary>
    /// An AgentType property that is never set keeps this value.
    /// </summary>
    Unknown = 0,
    [EnumMember(Value = @"IdentityManager")]
    IdentityManager = 1,
    [EnumMember(Value = @"RedactiveAgent")]
    RedactiveAgent = 2,
    [EnumMember(Value = @"UsbTransferAgent")]
    UsbTransferAgent = 3
}
