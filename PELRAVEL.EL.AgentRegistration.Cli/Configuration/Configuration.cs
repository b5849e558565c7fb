/*
 * Holds the settings bound from defaults and command-line switches, with nested retry,
 * registration and revoke settings, plus one cross-field check.
 */
namespace PELRAVEL.EL.AgentRegistration.Cli.Configuration;

public sealed class Configuration
{
    public RetryPolicySettings RetryPolicySettings { get; set; } = new();

    public Uri BaseUri { get; set; } = null!;
    
    public Guid AgencyId { get; set; }
    
    public string? CertificateCommonName { get; set; }
    
    public bool OnPrem { get; set; }
    
    public IdentityManagerType IdentityManagerType { get; set; }

    public RegistrationConfiguration RegistrationConfig { get; set; } = new();

    public RevokeConfiguration RevokeConfig { get; set; } = new();
    
    public bool IsDebug { get; set; }

    public string CsrTemplate { get; set; } = null!;

    /// <summary>
    /// Returns false only for Vmex with an empty AgencyId; for example, VmelCloud with Guid.Empty
    /// still passes.
    /// </summary>
    public bool ValidateAgencyId() =>
        IdentityManagerType != IdentityManagerType.Vmex || AgencyId != Guid.Empty;
}
