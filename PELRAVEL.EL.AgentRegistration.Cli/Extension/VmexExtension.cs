/*
 * Wires up the Vmex deployment. The subject name comes from the CSR template, the cloud strategy
 * is reused and CSRs come from the Vmex generator with basic constraints. The identity is a typed
 * HttpClient that points at the configured base URI.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using PELRAVEL.EL.AgentRegistration.Cli.Processing.Vmex;
using PELRAVEL.EL.AgentRegistration.Cli.Configuration;
using PELRAVEL.EL.AgentRegistration.Cli.Csr;
using PELRAVEL.EL.AgentRegistration.Cli.Processing;
using PELRAVEL.EL.AgentRegistration.Cli.Providers;

namespace PELRAVEL.EL.AgentRegistration.Cli.Extension;

[ExcludeFromCodeCoverage]
public static class VmexExtension
{
    public static void AddVmex(this IServiceCollection services, Configuration.Configuration configuration)
    {
        services.AddSingleton<ISubjectNameProvider, CsrTemplateSubjectNameProvider>();
        services.AddScoped<IAgentRegistrationStrategy, CloudAgentRegistrationStrategy>();
        services.AddScoped<IAgentCsrProvider, AgentCsrProvider>();
        services.AddScoped<ICsrProvider, CsrProvider>();
        services.AddScoped<ICertificateSigningRequestProvider, VmexCertificateSigningRequestProvider>();
        // Base address and headers are set once on the typed client. AgencyId travels as its
        // ToString text in the tenant header on every request.
        services.AddHttpClient<IIdentity, VmexIdentity>(client =>
        {
            client.BaseAddress = configuration.BaseUri;
            client.DefaultRequestHeaders.Add("Accept", "application/json");
            client.DefaultRequestHeaders.Add("X-WG-Tenant-Id", configuration.AgencyId.ToString());
        });

        // Unlike the El paths, this path registers no agent management client and no retry policy.
        services.AddScoped<IAgent, Agent>();
    }
}
