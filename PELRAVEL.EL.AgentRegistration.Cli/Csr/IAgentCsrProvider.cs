/*
 * Request and response shapes for an agent CSR: CSR details go in, and CSR text plus RSA key bytes
 * come out.
 */
namespace PELRAVEL.EL.AgentRegistration.Cli.Csr;

public interface IAgentCsrProvider
{
    AgentCsrResponse GetCsr(AgentCsrRequest request);
}

public class AgentCsrRequest
{
    public required string CsrDetails { get; init; }
}

public class AgentCsrResponse
{
    public string? CsrRequest { get; init; }
    public byte[]? RsaBytes { get; init; }
}
