/*
 * Shared base for the provisioning responses; it is abstract, so only its subclasses are
 * instantiated.
 */
using PELRAVEL.EL.AgentManagement.Domain.Enums;

namespace PELRAVEL.EL.AgentManagement.Domain.Responses.AgentProvisioning;

public abstract class AgentProvisioning
{
    public Guid Id { get; set; }
    public DateTime CreatedOn { get; set; }
    public string? InstallationName { get; set; }
    public DateTime ExpiresOn { get; set; }
    public int NumberOfMaxAttempts { get; set; }
    /// <summary>
    /// Counted against NumberOfMaxAttempts, for example 1 used of 3 leaves 2.
    /// </summary>
    public int NumberOfUsedAttempts { get; set; }
    public AgentType AgentType { get; set; }
    public string? CreatedBy { get; set; }
}
