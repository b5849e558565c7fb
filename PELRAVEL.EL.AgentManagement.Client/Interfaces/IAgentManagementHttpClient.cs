/*
 * Declares the agent operations: registering, signing, completing registration and deleting an
 * agent. Each takes an optional correlation id and returns a Response carrying a CorrelationId,
 * with a typed Body where the call yields one; deletion can be forced.
 */
using System;
using System.Threading.Tasks;
using PELRAVEL.EL.AgentManagement.Client.Models;
using PELRAVEL.EL.AgentManagement.Domain.Requests.Agent;
using PELRAVEL.EL.AgentManagement.Domain.Responses.Agent;

namespace PELRAVEL.EL.AgentManagement.Client.Interfaces;

public interface IAgentManagementHttpClient
{
    public Task<Response<AddAgentResponse>> RegisterAgent(AddAgentRequest request, string code, string? correlationId = null);
    public Task<Response> DeleteAgent(Guid agentId, string? correlationId = null, bool isForced = false);
    public Task<Response<SignAgentResponse>> SignAgent(SignAgentRequest request, string code, string? correlationId = null);
    public Task<Response<CompleteAgentRegistrationResponse>> RegisterAgentCompleted(CompleteAgentRegistrationRequest request, string code, string? correlationId = null);
}
