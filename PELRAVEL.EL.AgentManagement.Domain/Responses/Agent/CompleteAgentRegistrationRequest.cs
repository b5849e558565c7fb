/*
 * Same three fields as CompleteAgentRegistrationResponse: agent and machine Guids plus a
 * certificate serial number.
 */
namespace PELRAVEL.EL.AgentManagement.Domain.Responses.Agent;

public class CompleteAgentRegistrationRequest
{
    public Guid Id { get; set; }

    public Guid MachineId { get; set; }
    public string? CertificateSerialNumber { get; set; }
}
