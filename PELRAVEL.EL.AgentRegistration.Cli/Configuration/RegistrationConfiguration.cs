/*
 * Holds the agent registration settings. Code and AgentName are non-nullable but start as null
 * until set; the certificate and package fields are optional.
 */
using PELRAVEL.EL.AgentRegistration.Cli.Models;

namespace PELRAVEL.EL.AgentRegistration.Cli.Configuration;

public class RegistrationConfiguration
{
    public string Code { get; set; } = null!;

    public string AgentName { get; set; } = null!;

    public AgentType AgentType { get; set; }

    public ImportCertificateMode ImportCertificateMode { get; set; }

    public string? ImportCertificateCommonName { get; set; }

    public string? InstallationPackagePath { get; set; }
}
