/*
 * The registration steps: register, sign, install the certificate, then complete. Signing and
 * completion both need the add response, so registering must come first, and completion also takes
 * a certificate serial number.
 */
using PELRAVEL.EL.AgentRegistration.Cli.Models.Responses;

namespace PELRAVEL.EL.AgentRegistration.Cli.Processing;

public interface IAgentRegistrationStrategy
{
    Task<AddAgentResponseInternal?> RegisterAgent(NewAgentDto newAgent, string correlationId);

    Task<SignAgentResponseInternal?> SignAgent(
        NewAgentDto newAgent,
        AddAgentResponseInternal addAgentResponse,
        string correlationId);

    (string, string) InstallCertificate(string certificate, byte[] rsaBytes);

    Task<CompleteAgentRegistrationResponseInternal?> CompleteAgentRegistration(
        NewAgentDto newAgent,
        AddAgentResponseInternal addAgentResponse,
        string certificateSerialNumber,
        string correlationId);
}
