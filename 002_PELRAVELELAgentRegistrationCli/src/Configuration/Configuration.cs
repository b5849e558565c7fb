namespace PELRAVEL.EL.AgentRegistration.Cli.Configuration;

/// <summary>
/// Bound from the in-memory defaults and command-line keys built in Program.
/// </summary>
public sealed class Configuration
{
    public RetryPolicySettings? RetryPolicySettings { get; set; }
    
    public Uri? BaseUri { get; set; }
    
    public Guid AgencyId { get; set; }
    
    public string? CertificateCommonName { get; set; }
    
    public bool OnPrem { get; set; }
    
    public IdentityManagerType IdentityManagerType { get; set; }

    public RegistrationConfiguration? RegistrationConfig { get; set; }

    public RevokeConfiguration? RevokeConfig { get; set; }
    
    public bool IsDebug { get; set; }

    public string? CsrTemplate { get; set; }

    /// <summary>
    /// AgencyId is required only for Vmex; every other type passes even with an empty Guid.
    /// </summary>
    public bool ValidateAgencyId() =>
        IdentityManagerType != IdentityManagerType.Vmex || AgencyId != Guid.Empty;
}
