/*
 * Calls the identity manager service for each registration step and for deletion. The El paths
 * register VmelIdentity, and Vmex registers VmexIdentity as a typed HttpClient. Every step except
 * deletion takes a code.
 */
using PELRAVEL.EL.AgentRegistration.Cli.Models.Requests;
using PELRAVEL.EL.AgentRegistration.Cli.Models.Responses;

namespace PELRAVEL.EL.AgentRegistration.Cli.Processing;

public interface IIdentity
{
    Task<AddAgentResponseInternal?> RegisterAgent(AddAgentRequestInternal requestInternal,
        string code, string? correlationId = null);

    Task<SignAgentResponseInternal?> SignAgent(SignAgentRequestInternal requestInternal,
        string code, string? correlationId = null);

    /// <summary>
    /// Completion carries its own request type and returns a nullable response, like the other
    /// steps.
    /// </summary>
    Task<CompleteAgentRegistrationResponseInternal?> RegisterAgentCompleted(
        CompleteAgentRegistrationRequestInternal requestInternal,
        string code,
        string? correlationId = null);

    /// <summary>
    /// Force defaults to false; the correlation id is optional on every call.
    /// </summary>
    Task<ResponseBase?> DeleteAgent(Guid agentId, string? correlationId = null, bool force = false);
}
