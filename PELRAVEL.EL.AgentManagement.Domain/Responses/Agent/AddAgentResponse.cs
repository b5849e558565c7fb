/*
 * Agent data returned after an add: identifiers, names, type, status and install time.
 */
using PELRAVEL.EL.AgentManagement.Domain.Enums;

namespace PELRAVEL.EL.AgentManagement.Domain.Responses.Agent;

public class AddAgentResponse
{
    public Guid Id { get; set; }

    public string? FriendlyName { get; set; }
   
    public string? MachineName { get; set; }
   
    public Guid MachineId { get; set; }

    public AgentType AgentType { get; set; }

    public AgentStatus Status { get; set; }

    /// <summary>
    /// Not nullable here, unlike the optional InstalledOn on AddAgentRequest.
    /// </summary>
    public DateTime InstalledOn { get; set; }
}
