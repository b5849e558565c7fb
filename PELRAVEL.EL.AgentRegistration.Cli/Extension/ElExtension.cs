/*
 * Wires up the dependency injection services for the two Vmel deployments. The cloud path first
 * reads the installation package and lets it override the configuration. It then registers a
 * package-backed certificate provider and a cloud strategy, plus a CSR chain that uses the Vmel
 * generator. The on-prem path registers an on-prem strategy, a certificate provider built from the
 * configured common name and the default subject name provider. Both paths share BaseEl, which
 * supplies the agent management client with retries and the Agent implementation.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.DependencyInjection;
using PELRAVEL.EL.AgentManagement.Client;
using PELRAVEL.EL.AgentManagement.Client.Setup;
using PELRAVEL.EL.AgentRegistration.Cli.Configuration;
using PELRAVEL.EL.AgentRegistration.Cli.Csr;
using PELRAVEL.EL.AgentRegistration.Cli.InstallationPackage;
using PELRAVEL.EL.AgentRegistration.Cli.InstallationPackage.Processors;
using PELRAVEL.EL.AgentRegistration.Cli.Processing;
using PELRAVEL.EL.AgentRegistration.Cli.Providers;
using Polly;
using Polly.Extensions.Http;

namespace PELRAVEL.EL.AgentRegistration.Cli.Extension;

[ExcludeFromCodeCoverage]
public static class ElExtension
{
    /// <summary>
    /// This method is async because the package is read during registration. Callers must await it
    /// before building the provider, or the later registrations will be missing.
    /// </summary>
    public static async Task AddElCloud(this IServiceCollection services, Configuration.Configuration config)
    {
        // The extractor is created by hand rather than by the container because its output is
        // needed while services are still being registered. The same instance is then registered
        // as a singleton.
        var installationPackageExtractor = new InstallationPackageExtractor(
            config.RegistrationConfig.InstallationPackagePath,
            config.RegistrationConfig.Code,
            new ConfigFileProcessor(),
            new CertificateFileProcessor());
        // From here on the overridden configuration is used instead of config, so values from the
        // package reach the certificate provider and BaseEl.
        var configuration = await installationPackageExtractor.OverrideConfiguration(config);
        services.AddSingleton(installationPackageExtractor);
        services.AddSingleton<ICertificateProvider>(
            new InstallationPackageCertificateProvider(installationPackageExtractor,
                configuration.RegistrationConfig.Code));

        services.AddSingleton<ISubjectNameProvider, InstallationPackageSubjectNameProvider>();
        // false leaves IsOnPremise unset on the client settings.
        services.BaseEl(configuration, false);

        services.AddScoped<IIdentity, VmelIdentity>();
        services.AddScoped<IAgentRegistrationStrategy, CloudAgentRegistrationStrategy>();
        services.AddScoped<IAgentCsrProvider, AgentCsrProvider>();
        services.AddScoped<ICsrProvider, CsrProvider>();
        // Cloud CSRs come from the Vmel generator, which adds no extensions.
        services.AddScoped<ICertificateSigningRequestProvider, VmelCertificateSigningRequestProvider>();
    }

    public static void AddElOnPrem(
        this IServiceCollection services,
        Configuration.Configuration config)
    {
        // true sets IsOnPremise. Unlike the cloud path, this path registers no CSR chain.
        services.BaseEl(config, true);
        services.AddScoped<IIdentity, VmelIdentity>();
        services.AddScoped<IAgentRegistrationStrategy, OnPremAgentRegistrationStrategy>();
        // The certificate provider is built once from the configured common name and shared by
        // every scope.
        services.AddSingleton<ICertificateProvider>(new LocalMachineCertificateProvider(config.CertificateCommonName));
        services.AddSingleton<ISubjectNameProvider, DefaultSubjectNameProvider>();
    }

    private static void BaseEl(
        this IServiceCollection services,
        Configuration.Configuration configuration,
        bool isOnPrem)
    {
        // The factory is resolved inside the settings lambda, so the client certificate is created
        // when the settings are first requested, not while services are being registered.
        services.AddSingleton<AgentManagementCertificateFactory>();

        services.AddSingleton<AgentManagementClientSettings>(sp => new AgentManagementClientSettings
            {
                BaseUrl = configuration.BaseUri,
                AgencyId = configuration.AgencyId,
                Certificate = sp.GetRequiredService<AgentManagementCertificateFactory>().CreateCertificate(),
                IsOnPremise = isOnPrem
            })
            .AddAgentManagementClient()
            .AddPolicyHandler(GetRetryPolicy(configuration.RetryPolicySettings));

        services.AddScoped<IAgent, Agent>();
    }

    /// <summary>
    /// Handles 5xx, 408 and HttpRequestException, waiting attempt × 1 second between tries. With
    /// the default count of 3, the waits are 1, 2 and 3 seconds, 6 in total. A count of 0 means no
    /// retries.
    /// </summary>
    private static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy(RetryPolicySettings settings)
    {
        return HttpPolicyExtensions
            .HandleTransientHttpError()
            .WaitAndRetryAsync(settings.HttpRetryCount, retryAttempt => retryAttempt * TimeSpan.FromSeconds(1)
            );
    }
}
