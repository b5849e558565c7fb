/*
 * Supplies an X509 certificate; each El path registers one singleton.
 */
using System.Security.Cryptography.X509Certificates;

namespace PELRAVEL.EL.AgentRegistration.Cli.Providers;

internal interface ICertificateProvider
{
    X509Certificate2 GetCertificate();
}
