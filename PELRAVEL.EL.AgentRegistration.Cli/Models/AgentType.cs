/*
 * Agent kinds, written in JSON as camelCase names such as usbTransferAgent. Unknown is the zero
 * default.
 */
using System.Text.Json.Serialization;
using PELRAVEL.EL.AgentRegistration.Cli.Converters;

namespace PELRAVEL.EL.AgentRegistration.Cli.Models;

[JsonConverter(typeof(CaseConverter<AgentType>))]
public enum AgentType
{
    Unknown = 0,
    IdentityManager = 1,
    RedactiveAgent = 2,
    UsbTransferAgent = 3
}
