/*
 * Agent and machine Guids paired with a certificate serial number string.
 */
namespace PELRAVEL.EL.AgentManagement.Domain.Requests.Agent;

public class CompleteAgentRegistrationResponse
{
    public Guid Id { get; set; }

    public Guid MachineId { get; set; }
    public string? CertificateSerialNumber { get; set; }
}
