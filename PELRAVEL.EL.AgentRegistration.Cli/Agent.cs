/*
 * Drives agent registration and revocation against an agent management service, turning every
 * outcome into a status tuple instead of throwing. Registration runs the injected strategy's steps
 * in a fixed order, each feeding the next: register, sign, install the certificate locally, then
 * complete. Revocation is a single delete call through the identity service. Each operation
 * generates its own correlation id and passes it to the service calls, so the steps of one attempt
 * can be tied together. Exceptions are caught and logged here, and only an Unauthorized HTTP
 * status on revocation is mapped to something other than Failed.
 */
using System.Net;
using PELRAVEL.EL.AgentRegistration.Cli.Models.Responses;
using Microsoft.Extensions.Logging;
using PELRAVEL.EL.AgentRegistration.Cli.Processing;
using PELRAVEL.EL.AgentManagement.Client.Exceptions;
using PELRAVEL.EL.AgentRegistration.Cli.Configuration;

namespace PELRAVEL.EL.AgentRegistration.Cli;

public class Agent : IAgent
{
    private readonly IIdentity _identity;
    private readonly ILogger<Agent> _logger;
    private readonly IAgentRegistrationStrategy _agentRegistrationStrategy;

    public Agent(IIdentity identity, IAgentRegistrationStrategy agentRegistrationStrategy, ILogger<Agent> logger)
    {
        _identity = identity;
        _agentRegistrationStrategy = agentRegistrationStrategy;
        _logger = logger;
    }

    /// <summary>
    /// Returns the id from the sign response. If any step throws, it returns Failed with an empty
    /// id and no certificate data, so callers must check the status before using the id.
    /// </summary>
    public async Task<(AgentRegistrationStatus status, Guid agentId, CertificateData? certificateData)> RegisterAgent(
        NewAgentDto newAgentDto)
    {
        CompleteAgentRegistrationResponseInternal completeAgentRegistrationResponse;
        try
        {
            var correlationId = Guid.NewGuid().ToString();
            _logger.LogInformation($"Starting agent registration, agent type: {newAgentDto.AgentType}. Correlation Id: {correlationId}");
            var addAgentResponse = await _agentRegistrationStrategy.RegisterAgent(newAgentDto, correlationId);
            // Signing needs the add response, and the certificate and private key it returns are
            // what the next step installs.
            var signAgentResponse = await _agentRegistrationStrategy.SignAgent(newAgentDto, addAgentResponse, correlationId);
            (string certificateThumbprint, string certificateSerialNumber) installCertificateResponse = _agentRegistrationStrategy.InstallCertificate(
                signAgentResponse.Certificate, signAgentResponse.PrivateKey);
            // Completion reports the installed certificate's serial number, so it runs only after
            // the certificate is on the machine.
            completeAgentRegistrationResponse = await _agentRegistrationStrategy.CompleteAgentRegistration(newAgentDto, addAgentResponse,
                installCertificateResponse.certificateSerialNumber, correlationId);
            _logger.LogInformation($"Agent {addAgentResponse.Id} successfully registered on machineId: {signAgentResponse.MachineId}");
            // Built only after completion succeeds, so a failure in completion leaves the caller
            // with no certificate data even though the certificate was already installed.
            var certificateData = GetCertificateData(newAgentDto, installCertificateResponse, completeAgentRegistrationResponse);
            return (AgentRegistrationStatus.Ok, signAgentResponse.Id, certificateData);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error on agent registration, agent type: {newAgentDto.AgentType}");
            return (AgentRegistrationStatus.Failed, Guid.Empty, null);
        }
    }

    private static CertificateData? GetCertificateData(NewAgentDto newAgentDto,
        (string certificateThumbprint, string certificateSerialNumber) installCertificateResponse,
        CompleteAgentRegistrationResponseInternal completeAgentRegistrationResponse)
    {
        // With import disabled the caller gets no thumbprint or serial number even though the certificate
        // was installed.
        if (newAgentDto.ImportCertificateMode == ImportCertificateMode.Disabled) return null;

        // The thumbprint comes from the local install, while the serial number comes from the
        // completion response.
        return new CertificateData(installCertificateResponse.certificateThumbprint,
            completeAgentRegistrationResponse.CertificateSerialNumber);
    }

    public async Task<(AgentRegistrationStatus status, Guid agentId)> RevokeAgent(Guid agentId)
    {
        try
        {
            var correlationId = Guid.NewGuid().ToString();
            _logger.LogInformation($"Starting agent revoke, id: {agentId}. Correlation Id: {correlationId}");
            var response = await _identity.DeleteAgent(agentId, correlationId);
            // Logs the correlation id taken from the delete response rather than the one generated
            // above.
            _logger.LogInformation("Agent {agentId} successfully revoked. Correlation Id: {corId}",
                agentId, response.CorrelationId);
            return (AgentRegistrationStatus.Ok, agentId);
        }
        catch (AgentManagementException exc)
        {
            _logger.LogError(exc, "Error on agent revocation, agent id: {agentId}",
                agentId);
            return (MapStatusCode(exc), Guid.Empty);
        }
        catch (Exception exc)
        {
            _logger.LogError(exc, "Error on agent revocation, agent id: {agentId}",
                agentId);
            return (AgentRegistrationStatus.Failed, Guid.Empty);
        }
    }

    /// <summary>
    /// Example: a 401 from the service yields Unauthorized, while any other code, such as 404 or
    /// 500, yields Failed.
    /// </summary>
    private static AgentRegistrationStatus MapStatusCode(AgentManagementException exc)
        => exc.StatusCode switch
        {
            HttpStatusCode.Unauthorized => AgentRegistrationStatus.Unauthorized,
            _ => AgentRegistrationStatus.Failed
        };
}
