/*
 * Loads a password-protected certificate by copying the stream, from its current position, into
 * memory as a byte array. The stream is not disposed here.
 */
using System.Security.Cryptography.X509Certificates;

namespace PELRAVEL.EL.AgentRegistration.Cli.InstallationPackage.Processors;

internal class CertificateFileProcessor
{
    internal X509Certificate2 GetCertificateFromStream(Stream stream, string password)
    {
        using var memoryStream = new MemoryStream();
        stream.CopyTo(memoryStream);
        return new X509Certificate2(memoryStream.ToArray(), password);
    }
}
