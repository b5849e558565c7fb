/*
 * The agent contract: registration returns a status, an agent id and certificate data, and
 * revocation returns a status and an id.
 */
namespace PELRAVEL.EL.AgentRegistration.Cli;

public interface IAgent
{
    Task<(AgentRegistrationStatus status, Guid agentId, CertificateData certificateData)> RegisterAgent(NewAgentDto newAgent);
    Task<(AgentRegistrationStatus status, Guid agentId)> RevokeAgent(Guid agentId);
}

public enum AgentRegistrationStatus
{
    Ok = 0,
    Unauthorized = 1,
    Failed = 2,
}
