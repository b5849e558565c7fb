/*
 * Registers an agent with the agent management service without creating a key pair or signing
 * request locally. RegisterAgent turns the NewAgentDto into an add request and returns the new Id
 * and MachineId, which SignAgent and CompleteAgentRegistration then reuse to address the same
 * agent. Each call sends the DTO's Code and the correlation id, and each reply is converted by one
 * mapper built in the constructor.
 */
using PELRAVEL.EL.AgentManagement.Client.Interfaces;
using PELRAVEL.EL.AgentRegistration.Cli.Mapper;
using PELRAVEL.EL.AgentRegistration.Cli.Models.Responses;

namespace PELRAVEL.EL.AgentRegistration.Cli.Processing;

public class OnPremAgentRegistrationStrategy : IAgentRegistrationStrategy
{
    private readonly IAgentManagementHttpClient _agentManagementHttpClient;
    private readonly VmelIdentityMappers _mapper;

    public OnPremAgentRegistrationStrategy(IAgentManagementHttpClient agentManagementHttpClient)
    {
        _agentManagementHttpClient = agentManagementHttpClient;
        // The mapper is created here rather than injected, so callers cannot replace it through
        // the constructor.
        _mapper = new VmelIdentityMappers();
    }

    /// <summary>
    /// Both tuple values are always null here, so callers must accept a null thumbprint and serial
    /// number.
    /// </summary>
    public (string?, string?) InstallCertificate(string certificate, byte[]? rsaBytes = null)
    {
        // In on-prem mode we don't create CSR here
        return (null, null);
    }

    public async Task<CompleteAgentRegistrationResponseInternal> CompleteAgentRegistration(NewAgentDto newAgentDto, AddAgentResponseInternal registerAgent, string certificateSerialNumber, string corId)
    {
        // registerAgent is expected to be the result of RegisterAgent; the null-forgiving
        // MachineId only silences the compiler, so a missing value is passed on as null.
        var model = new AgentManagement.Domain.Responses.Agent.CompleteAgentRegistrationRequest
        {
            MachineId = registerAgent.MachineId!,
            Id = registerAgent.Id,
            CertificateSerialNumber = certificateSerialNumber
        };
        var response = await _agentManagementHttpClient.RegisterAgentCompleted(model, newAgentDto.Code!, corId);
        return _mapper.MapCompleteAgentRegistrationResponse(response);
    }

    public async Task<SignAgentResponseInternal> SignAgent(NewAgentDto newAgentDto, AddAgentResponseInternal registerAgent, string corId)
    {
        // Csr is always null here, so the request carries only the Id and MachineId that
        // RegisterAgent returned.
        var signModel = new AgentManagement.Domain.Requests.Agent.SignAgentRequest
        {
            Id = registerAgent.Id,
            MachineId = registerAgent.MachineId!,
            Csr = null
        };
        var response = await _agentManagementHttpClient.SignAgent(signModel, newAgentDto.Code!, corId);
        return _mapper.MapSignAgentResponse(response);
    }

    public async Task<AddAgentResponseInternal> RegisterAgent(NewAgentDto newAgentDto, string corId)
    {
        // The AgentType cast keeps the numeric value, so both agent type enums must use the same
        // numbering.
        var addAgentRequestModel = new AgentManagement.Domain.Requests.Agent.AddAgentRequest
        {
            AgentType = (AgentManagement.Domain.Enums.AgentType)newAgentDto.AgentType,
            FriendlyName = newAgentDto.FriendlyName,
            MachineName = newAgentDto.MachineName
        };
        var agentResponse = await _agentManagementHttpClient.RegisterAgent(addAgentRequestModel, newAgentDto.Code!, corId);
        return _mapper.MapAddAgentResponse(agentResponse);
    }
}
