/*
 * Wraps a raw signing request as PEM text. The injected generator returns CSR bytes and a key. The
 * bytes are Base64-encoded, laid out at the 64-column PEM line width and framed by BEGIN and END
 * CERTIFICATE REQUEST markers. The RSA key bytes pass through unchanged.
 */
using Validation;

namespace PELRAVEL.EL.AgentRegistration.Cli.Csr;

public interface ICsrProvider
{
    public AgentCsrResponse GenerateCsr(string subjectName);
}

public class CsrProvider : ICsrProvider
{
    private readonly ICertificateSigningRequestProvider _certificateSigningRequestProvider;

    public CsrProvider(ICertificateSigningRequestProvider certificateSigningRequestProvider)
    {
        Requires.NotNull(certificateSigningRequestProvider, nameof(certificateSigningRequestProvider));
        _certificateSigningRequestProvider = certificateSigningRequestProvider;
    }

    public AgentCsrResponse GenerateCsr(string subjectName)
    {
        var csrResponse = _certificateSigningRequestProvider.CreateSigningRequest(subjectName);
        // If CsrBytes is null, Convert.ToBase64String throws, so the generator must always fill
        // it.
        var b64Encoded = Convert.ToBase64String(csrResponse.CsrBytes!);
        // The separator and the marker joins all use a bare '\n', so the PEM text has Unix line
        // endings throughout.
        var formatted = Tools.StringHelper.AddCharSeparator(b64Encoded, 64, '\n');
        var output = new System.Text.StringBuilder()
            .Append("-----BEGIN CERTIFICATE REQUEST-----").Append('\n')
            .Append(formatted).Append('\n')
            .Append("-----END CERTIFICATE REQUEST-----");
        return new AgentCsrResponse
        {
            CsrRequest = output.ToString(),
            RsaBytes = csrResponse.RsaBytes
        };
    }
}
