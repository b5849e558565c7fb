/*
 * Gets the CSR subject name from the installation package extractor, passing CsrDetails through
 * unchanged, so the extractor decides how those details are read.
 */
using PELRAVEL.EL.AgentRegistration.Cli.Csr;
using PELRAVEL.EL.AgentRegistration.Cli.InstallationPackage;

namespace PELRAVEL.EL.AgentRegistration.Cli.Providers;

internal class InstallationPackageSubjectNameProvider : ISubjectNameProvider
{
    private readonly InstallationPackageExtractor _installationPackageExtractor;

    public InstallationPackageSubjectNameProvider(InstallationPackageExtractor installationPackageExtractor)
    {
        _installationPackageExtractor = installationPackageExtractor;
    }

    public string GetSubjectName(AgentCsrRequest agentCsrRequest) =>
        _installationPackageExtractor.GetSubjectName(agentCsrRequest.CsrDetails);
}
