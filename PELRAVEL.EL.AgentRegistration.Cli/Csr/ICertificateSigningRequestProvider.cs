/*
 * Creates a raw signing request for a subject name and returns the request bytes and RSA key
 * bytes.
 */
namespace PELRAVEL.EL.AgentRegistration.Cli.Csr;

public interface ICertificateSigningRequestProvider
{
    public CreateCsrResponse CreateSigningRequest(string subjectName);
}

public class CreateCsrResponse
{
    public byte[]? CsrBytes { get; init; }
    public byte[]? RsaBytes { get; init; }
}
