/*
 * Holds a Certificate string with its serial number and expiry for the given agent and machine
 * Guids.
 */
namespace PELRAVEL.EL.AgentManagement.Domain.Responses.Agent;

public class SignAgentResponse
{
    public Guid Id { get; set; }

    public Guid MachineId { get; set; }

    public string? Certificate { get; set; }

    public DateTime ExpiresOn { get; set; }

    public string? CertificateSerialNumber { get; set; }
}
