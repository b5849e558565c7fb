/*
 * A revoke is requested only when AgentId holds a non-empty Guid.
 */
namespace PELRAVEL.EL.AgentRegistration.Cli.Configuration;

public class RevokeConfiguration
{
    public Guid AgentId { get; set; }
    public bool IsRevoke => this.AgentId != Guid.Empty;
}
