/*
 * Read view of one agent; unlike AddAgentResponse it has no MachineName but adds an optional
 * ExpiresOn.
 */
using PELRAVEL.EL.AgentManagement.Domain.Enums;

namespace PELRAVEL.EL.AgentManagement.Domain.Responses.Agent;

public class GetAgentResponse
{
    public Guid Id { get; set; }

    public string? FriendlyName { get; set; }

    public AgentType AgentType { get; set; }

    public AgentStatus Status { get; set; }

    public DateTime InstalledOn { get; set; }

    public Guid MachineId { get; set; }

    /// <summary>
    /// Nullable, so it stays null when no expiry value is supplied.
    /// </summary>
    public DateTime? ExpiresOn { get; set; }
}
