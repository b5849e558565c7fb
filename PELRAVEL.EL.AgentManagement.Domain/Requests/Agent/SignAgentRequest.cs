/*
 * Agent and machine Guids plus a Csr string; missing Guids read as Guid.Empty.
 */
namespace PELRAVEL.EL.AgentManagement.Domain.Requests.Agent;

public class SignAgentRequest
{
    public Guid Id { get; set; }

    public Guid MachineId { get; set; }

    public string? Csr { get; set; }
}
