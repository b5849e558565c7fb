/*
 * Like the Vmel generator (a new 2048-bit key, SHA-256 and PKCS#1 signing), except that the
 * request also carries a basic constraints extension.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace PELRAVEL.EL.AgentRegistration.Cli.Csr;

public class VmexCertificateSigningRequestProvider : ICertificateSigningRequestProvider
{
    public CreateCsrResponse CreateSigningRequest(string subjectName)
    {
        using var rsa = RSA.Create(2048);
        var csr = new CertificateRequest(
            new X500DistinguishedName(subjectName),
            rsa,
            HashAlgorithmName.SHA256,
            RSASignaturePadding.Pkcs1);
        // The arguments mean not a CA, no path length constraint (so the 0 is ignored) and a
        // non-critical extension.
        csr.CertificateExtensions.Add(new X509BasicConstraintsExtension(
            false,
            false, 0, false));
        return new CreateCsrResponse
        {
            CsrBytes = csr.CreateSigningRequest(),
            RsaBytes = rsa.ExportRSAPrivateKey()
        };
    }
}
