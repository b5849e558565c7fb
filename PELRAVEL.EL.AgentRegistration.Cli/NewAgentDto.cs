/*
 * Record grouping an agent's type, names, code, certificate import settings and identity manager
 * type; the optional strings default to null.
 */
using PELRAVEL.EL.AgentRegistration.Cli.Configuration;
using PELRAVEL.EL.AgentRegistration.Cli.Models;

namespace PELRAVEL.EL.AgentRegistration.Cli;

public record NewAgentDto
{
    public AgentType AgentType { get; init; }
    public string? FriendlyName { get; init; } = null;
    public string? MachineName { get; init; } = null;
    public string? Code { get; init; } = null;
    /// <summary>
    /// Unlike the init-only properties, this and CertificateDetails can still be changed after the
    /// record is created.
    /// </summary>
    public ImportCertificateMode ImportCertificateMode { get; set; }
    public string? CertificateDetails { get; set; } = null;
    public IdentityManagerType IdentityManagerType { get; init; }
}
