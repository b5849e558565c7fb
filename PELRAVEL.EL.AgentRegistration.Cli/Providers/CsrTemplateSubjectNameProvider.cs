using PELRAVEL.EL.AgentRegistration.Cli.Csr;

namespace PELRAVEL.EL.AgentRegistration.Cli.Providers;

internal class CsrTemplateSubjectNameProvider : ISubjectNameProvider
{
    public string GetSubjectName(AgentCsrRequest agentCsrRequest)
    {
        // CsrDetails is read as "/KEY=value/KEY=value"; each part splits at its first '=', and a
        // repeated key such as a second CN is kept.
        var subjectParameters = agentCsrRequest.CsrDetails
            .Split('/', StringSplitOptions.RemoveEmptyEntries)
            .Select(part => part.Split('=', 2))
            .Select(parts => KeyValuePair.Create(parts[0], parts[1]));

        // "/CN=a/O=b" becomes "CN=a, O=b".
        return string.Join(", ", subjectParameters.Select(x => x.Key + "=" + x.Value));
    }
}
