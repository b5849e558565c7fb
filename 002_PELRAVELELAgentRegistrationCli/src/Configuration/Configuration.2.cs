namespace PELRAVEL.EL.AgentRegistration.Cli.Configuration;

public class Configuration
{
    /// <summary>
    /// Must be set before use; the initializer only silences the nullable warning.
    /// </summary>
    public Uri BaseUri { get; set; } = null!;

    public Guid AgencyId { get; set; }

    public string? CertificateCommonName { get; set; }

    public bool OnPrem { get; set; }

    public IdentityManagerType IdentityManagerType { get; set; }

    public bool IsDebug { get; set; }

    /// <summary>
    /// Read only for Vmex, where it is the subject detail sent for CSR creation.
    /// </summary>
    public string CsrTemplate { get; set; } = null!;

    public RetryPolicySettings RetryPolicySettings { get; set; } = new();

    public RegistrationConfiguration RegistrationConfig { get; set; } = new();

    public RevokeConfiguration RevokeConfig { get; set; } = new();
}
