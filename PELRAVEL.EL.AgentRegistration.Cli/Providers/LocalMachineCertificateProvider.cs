/*
 * Finds the certificate with the thumbprint given at construction in the local machine personal
 * store, opened read-only, and returns the first match.
 */
using System.Security.Cryptography.X509Certificates;

namespace PELRAVEL.EL.AgentRegistration.Cli.Providers;

internal class LocalMachineCertificateProvider : ICertificateProvider
{
    private readonly string _thumbprint;

    public LocalMachineCertificateProvider(string? thumbprint)
    {
        _thumbprint = thumbprint;
    }

    public X509Certificate2 GetCertificate() => GetCertificateByThumbprint(StoreName.My, _thumbprint);

    private static X509Certificate2 GetCertificateByThumbprint(StoreName storeName, string thumbprint)
    {
        using X509Store certStore = new(storeName, StoreLocation.LocalMachine);
        certStore.Open(OpenFlags.ReadOnly);
        // validOnly is false, so expired or untrusted matches are still returned; no match throws
        // ArgumentNullException with the thumbprint in its text.
        return certStore.Certificates
                .Find(X509FindType.FindByThumbprint, thumbprint, false)
                .FirstOrDefault() ??
            throw new ArgumentNullException("Certificate not found - thumbprint: " + thumbprint);
    }
}
