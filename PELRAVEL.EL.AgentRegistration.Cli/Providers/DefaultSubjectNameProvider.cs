/*
 * Builds a subject name with CsrDetails as the common name, followed by fixed organisation and
 * country parts.
 */
using PELRAVEL.EL.AgentRegistration.Cli.Csr;

namespace PELRAVEL.EL.AgentRegistration.Cli.Providers;

internal class DefaultSubjectNameProvider : ISubjectNameProvider
{
    public string GetSubjectName(AgentCsrRequest agentCsrRequest) => $"CN={agentCsrRequest.CsrDetails}, O=Pritatro, C=PL";
}
