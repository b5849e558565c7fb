/*
 * Supplies the certificate by asking the installation package extractor for the one at the path
 * set at construction; each call delegates again, so nothing is cached here.
 */
using PELRAVEL.EL.AgentRegistration.Cli.InstallationPackage;
using System.Security.Cryptography.X509Certificates;

namespace PELRAVEL.EL.AgentRegistration.Cli.Providers;

internal class InstallationPackageCertificateProvider : ICertificateProvider
{
    private readonly InstallationPackageExtractor _extractor;
    private readonly string _certificatePath;

    public InstallationPackageCertificateProvider(
        InstallationPackageExtractor extractor,
        string certificatePath)
    {
        _extractor = extractor;
        _certificatePath = certificatePath;
    }

    public X509Certificate2 GetCertificate() => _extractor.GetCertificate(_certificatePath);
}
