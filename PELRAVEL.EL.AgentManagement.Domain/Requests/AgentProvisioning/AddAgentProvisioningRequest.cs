/*
 * Input for creating a provisioning entry with a name, creator, expiry, attempt limit and agent
 * type.
 */
using PELRAVEL.EL.AgentManagement.Domain.Enums;

namespace PELRAVEL.EL.AgentManagement.Domain.Requests.AgentProvisioning;

public class AddAgentProvisioningRequest
{
    public string? InstallationName { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime ExpiresOn { get; set; }
    /// <summary>
    /// Plain int, so an omitted value deserializes as 0.
    /// </summary>
    public int NumberOfMaxAttempts { get; set; }
    public AgentType AgentType { get; set; }
}
