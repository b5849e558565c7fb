/*
 * Payload giving a new agent's name, machine, type and install time.
 */
using PELRAVEL.EL.AgentManagement.Domain.Enums;

namespace PELRAVEL.EL.AgentManagement.Domain.Requests.Agent;

public class AddAgentRequest
{
    public string? FriendlyName { get; set; }
    public DateTime? InstalledOn { get; set; }
    /// <summary>
    /// Not nullable, so when it is missing from the JSON it stays AgentType.Unknown (0).
    /// </summary>
    public AgentType AgentType { get; set; }
    public string? MachineName { get; set; }
}
