/*
 * Makes a new 2048-bit RSA key on every call and signs a request with SHA-256 and PKCS#1 v1.5
 * padding, adding no extensions. It returns the DER request together with the key exported as a
 * PKCS#1 private key.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace PELRAVEL.EL.AgentRegistration.Cli.Csr;

public class VmelCertificateSigningRequestProvider : ICertificateSigningRequestProvider
{
    public CreateCsrResponse CreateSigningRequest(string subjectName)
    {
        // The RSA object is disposed when the method returns, so the key lives on only in the
        // exported RsaBytes.
        using var rsa = RSA.Create(2048);
        var csr = new CertificateRequest(
            new X500DistinguishedName(subjectName),
            rsa,
            HashAlgorithmName.SHA256,
            RSASignaturePadding.Pkcs1);
        return new CreateCsrResponse
        {
            CsrBytes = csr.CreateSigningRequest(),
            RsaBytes = rsa.ExportRSAPrivateKey()
        };
    }
}
