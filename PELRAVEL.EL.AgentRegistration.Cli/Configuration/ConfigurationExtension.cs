/*
 * Chooses the value that describes the agent's certificate: the CSR template for Vmex, and the
 * import common name for both Vmel kinds.
 */
using System.Diagnostics.CodeAnalysis;

namespace PELRAVEL.EL.AgentRegistration.Cli.Configuration;

[ExcludeFromCodeCoverage]
public static class ConfigurationExtension
{
    public static string GetCertificateDetails(this Configuration configuration)
    {
        return configuration.IdentityManagerType == IdentityManagerType.Vmex
            ? configuration.CsrTemplate
            : configuration.RegistrationConfig.ImportCertificateCommonName;
    }
}
