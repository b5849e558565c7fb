using PELRAVEL.EL.AgentRegistration.Cli.Models.Requests;
using PELRAVEL.EL.AgentRegistration.Cli.Models.Responses;

namespace PELRAVEL.EL.AgentRegistration.Cli.Processing;

public interface IIdentity
{
    Task<AddAgentResponseInternal?> RegisterAgent(AddAgentRequestInternal requestInternal,
        string csr, string? token = null);

    Task<SignAgentResponseInternal?> SignAgent(SignAgentRequestInternal requestInternal,
        string agentId, string? token = null);

    Task<CompleteAgentRegistrationResponseInternal?> RegisterAgentCompleted(
        CompleteAgentRegistrationRequestInternal requestInternal,
        string agentId,
        string? token = null);

    /// <summary>
    /// Force defaults to false; the token is optional on every call.
    /// </summary>
    Task<ResponseBase?> DeleteAgent(Guid agentId, string? token = null, bool force = false);
}
