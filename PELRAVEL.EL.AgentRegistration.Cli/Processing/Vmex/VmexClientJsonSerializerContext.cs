using System.Text.Json;
using System.Text.Json.Serialization;
using PELRAVEL.EL.AgentRegistration.Cli.Models.Requests;
using PELRAVEL.EL.AgentRegistration.Cli.Models.Responses;

namespace PELRAVEL.EL.AgentRegistration.Cli.Processing.Vmex;

[JsonSourceGenerationOptions(UseStringEnumConverter = true)]
[JsonSerializable(typeof(AddAgentRequestInternal))]
[JsonSerializable(typeof(SignAgentRequestInternal))]
[JsonSerializable(typeof(CompleteAgentRegistrationRequestInternal))]
[JsonSerializable(typeof(AddAgentResponseInternal))]
[JsonSerializable(typeof(SignAgentResponseInternal))]
[JsonSerializable(typeof(CompleteAgentRegistrationResponseInternal))]
public partial class VmexClientJsonSerializerContext : JsonSerializerContext
{
}
