// Stand-in for the Windows LocalMachine certificate store the service reads its client certificate from.
using System.Security.Cryptography.X509Certificates;
using TransferService.Certificte;

namespace TransferServiceHost;

/// <summary>
/// The client certificate from a PFX file instead of the LocalMachine store.
/// </summary>
public class PfxCertificateStore(string path, string password) : ICertificateStore
{
    public X509Certificate2 GetClientCertificate() => X509CertificateLoader.LoadPkcs12FromFile(path, password);

    public DateTime? GetCertificateExpirationDate() => GetClientCertificate().NotAfter;
}
