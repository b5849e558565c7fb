/*
 * Builds an agent's CSR in two steps: the subject name provider turns the request into an X.500
 * subject name, and the CSR provider then creates the signing request for that name.
 */
using PELRAVEL.EL.AgentRegistration.Cli.Providers;
using Validation;

namespace PELRAVEL.EL.AgentRegistration.Cli.Csr;

internal class AgentCsrProvider : IAgentCsrProvider
{
    private readonly ICsrProvider _csrProvider;
    private readonly ISubjectNameProvider _subjectNameProvider;

    public AgentCsrProvider(
        ICsrProvider csrProvider,
        ISubjectNameProvider subjectNameProvider)
    {
        // Each dependency is checked as it is stored, so a missing registration throws at
        // construction instead of on the first GetCsr call.
        Requires.NotNull(csrProvider, nameof(csrProvider));
        _csrProvider = csrProvider;
        Requires.NotNull(subjectNameProvider, nameof(subjectNameProvider));
        _subjectNameProvider = subjectNameProvider;
    }

    public AgentCsrResponse GetCsr(AgentCsrRequest request)
    {
        var subjectName = _subjectNameProvider.GetSubjectName(request);
        return _csrProvider.GenerateCsr(subjectName);
    }
}
