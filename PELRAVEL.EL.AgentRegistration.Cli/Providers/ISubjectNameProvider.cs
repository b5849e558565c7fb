/*
 * Turns a CSR request into the X.500 subject name to sign.
 */
using PELRAVEL.EL.AgentRegistration.Cli.Csr;

namespace PELRAVEL.EL.AgentRegistration.Cli.Providers;

public interface ISubjectNameProvider
{
    string GetSubjectName(AgentCsrRequest request);
}
