/*
 * Adapts the CLI's internal request models to the agent management service. Each method copies
 * fields into the matching domain request, calls the HTTP client with the caller's code and
 * optional correlation id, and converts the reply with a mapper built once in the constructor.
 * Unlike the on-prem strategy, the code is passed on every call, SignAgent forwards whatever Csr
 * it is given, and DeleteAgent hands the agent id and force flag straight through.
 */
using PELRAVEL.EL.AgentManagement.Client.Interfaces;
using PELRAVEL.EL.AgentRegistration.Cli.Mapper;
using PELRAVEL.EL.AgentRegistration.Cli.Models.Requests;
using PELRAVEL.EL.AgentRegistration.Cli.Models.Responses;

namespace PELRAVEL.EL.AgentRegistration.Cli.Processing;

public class VmelIdentity : IIdentity
{
    private readonly IAgentManagementHttpClient _agentManagementHttpClient;
    private readonly VmelIdentityMappers _mappers;

    public VmelIdentity(IAgentManagementHttpClient agentManagementHttpClient)
    {
        _agentManagementHttpClient = agentManagementHttpClient;
        _mappers = new VmelIdentityMappers();
    }

    public async Task<AddAgentResponseInternal> RegisterAgent(AddAgentRequestInternal addAgentRequest, string code, string? correlationId = null)
    {
        // The cast keeps the numeric value of AgentType, so the internal and domain enums must
        // share their numbering.
        var addAgentRequestModel = new AgentManagement.Domain.Requests.Agent.AddAgentRequest
        {
            AgentType = (AgentManagement.Domain.Enums.AgentType)addAgentRequest.AgentType,
            FriendlyName = addAgentRequest.FriendlyName,
            MachineName = addAgentRequest.MachineName
        };

        // A null correlationId is not replaced; it goes to the client exactly as received.
        var addAgentResponse = await _agentManagementHttpClient.RegisterAgent(addAgentRequestModel, code, correlationId);
        return _mappers.MapAddAgentResponse(addAgentResponse);
    }

    public async Task<SignAgentResponseInternal> SignAgent(SignAgentRequestInternal signAgentRequest, string code, string? correlationId = null)
    {
        // Csr is copied unchanged, so a null here reaches the service just as the on-prem
        // strategy's null does.
        var model = new AgentManagement.Domain.Requests.Agent.SignAgentRequest
        {
            Id = signAgentRequest.Id,
            MachineId = signAgentRequest.MachineId,
            Csr = signAgentRequest.Csr
        };
        var response = await _agentManagementHttpClient.SignAgent(model, code, correlationId);
        return _mappers.MapSignAgentResponse(response);
    }

    public async Task<CompleteAgentRegistrationResponseInternal> RegisterAgentCompleted(CompleteAgentRegistrationRequestInternal completeAgentRegistrationRequest, string code, string? correlationId = null)
    {
        // Fields are copied one to one without checks, so an empty Id or serial number still
        // reaches the service.
        var model = new AgentManagement.Domain.Responses.Agent.CompleteAgentRegistrationRequest
        {
            Id = completeAgentRegistrationRequest.Id,
            MachineId = completeAgentRegistrationRequest.MachineId,
            CertificateSerialNumber = completeAgentRegistrationRequest.CertificateSerialNumber
        };
        var response = await _agentManagementHttpClient.RegisterAgentCompleted(model, code, correlationId);
        return _mappers.MapCompleteAgentRegistrationResponse(response);
    }

    /// <summary>
    /// isForced defaults to false, so a forced delete happens only when the caller asks for it; the
    /// reply is mapped to the shared ResponseBase shape.
    /// </summary>
    public async Task<ResponseBase> DeleteAgent(Guid agentId, string? correlationId = null, bool isForced = false)
    {
        var response = await _agentManagementHttpClient.DeleteAgent(agentId, correlationId, isForced);
        return _mappers.MapDeleteAgentResponse(response);
    }
}
