/*
 * Wraps a certificate provider so callers obtain an X509Certificate2 through CreateCertificate,
 * which returns whatever the provider gives without checking or changing it.
 */
using PELRAVEL.EL.AgentRegistration.Cli.Providers;
using System.Security.Cryptography.X509Certificates;

namespace PELRAVEL.EL.AgentRegistration.Cli
{
    internal class AgentManagementCertificateFactory
    {
        private readonly ICertificateProvider _certificateProvider;

        public AgentManagementCertificateFactory(ICertificateProvider certificateProvider)
        {
            _certificateProvider = certificateProvider;
        }

        internal X509Certificate2 CreateCertificate()
        {
            return _certificateProvider.GetCertificate();
        }
    }
}
