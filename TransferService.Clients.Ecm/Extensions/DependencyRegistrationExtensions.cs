/*
 * Registers the ECM and external-service typed HTTP clients, along with their configuration,
 * serializer options and message handlers. Both configuration sections are read once at startup
 * and stored as singletons. The same EcmClientConfiguration values and one retry delay sequence
 * feed both clients. AddDefaultEcmClientHandler gives each client the same pipeline: correlation
 * and user-agent handlers, a primary handler carrying a client certificate, and a retry policy.
 */
using System;
using System.Net;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Polly;
using Polly.Contrib.WaitAndRetry;
using Polly.Extensions.Http;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Certificte;
using TransferService.Clients.Ecm.Configuration;
using TransferService.Clients.Ecm.Middlewares;
using TransferService.Clients.Ecm.Serialization;

namespace TransferService.Clients.Ecm.Extensions;

public static class DependencyRegistrationExtensions
{
    public static IServiceCollection AddEcmClient(this IServiceCollection services, IConfiguration config)
    {
        // GetRequiredSection throws when the section is absent. BindNonPublicProperties is needed
        // because the configuration class has only private setters, which binding would otherwise
        // skip.
        var ecmClientConfig = config.GetRequiredSection(nameof(EcmClientConfiguration)).Get<EcmClientConfiguration>(o =>
        {
            o.BindNonPublicProperties = true;
        });

        var externalServiceClientConfiguration = config.GetRequiredSection(nameof(ExternalServiceClientConfiguration))
            .Get<ExternalServiceClientConfiguration>(o =>
            {
                o.BindNonPublicProperties = true;
            });

        services.AddSingleton(ecmClientConfig);
        services.AddSingleton(externalServiceClientConfiguration);

        // Yields RetryAttempts jittered delays whose first delay has a median near
        // RetrySleepDuration. For example, 3 attempts with 1 second give three randomized, roughly
        // growing waits.
        var delay = Backoff.DecorrelatedJitterBackoffV2(
            ecmClientConfig.RetrySleepDuration,
            ecmClientConfig.RetryAttempts);

        services.AddSingleton<EcmApiJsonSerialzerOptions>();

        services.AddHttpClient<IEcmClient, EcmClient>(client =>
            {
                client.Timeout = ecmClientConfig.RequestTimeout;
                client.BaseAddress = new Uri(ecmClientConfig.BaseAddress);
                client.DefaultRequestHeaders.Add(Constants.HeaderNames.TenantIdHeader, ecmClientConfig.TenantId);
                client.DefaultRequestHeaders.ExpectContinue = false;
            })
            .AddDefaultEcmClientHandler(ecmClientConfig, delay);

        // No BaseAddress is set here, which is why ExternalServiceClient resolves relative
        // download URIs itself.
        services.AddHttpClient<IExternalServiceClient, ExternalServiceClient>(client =>
            {
                client.Timeout = ecmClientConfig.RequestTimeout;
                client.DefaultRequestHeaders.Add(Constants.HeaderNames.TenantIdHeader, ecmClientConfig.TenantId);
                client.DefaultRequestHeaders.ExpectContinue = false;
            })
            .AddDefaultEcmClientHandler(ecmClientConfig, delay);

        // Registered as transient because the handler builder resolves a fresh instance for each
        // handler chain it builds.
        services.AddTransient<CorrelationIdMiddleware>();
        services.AddTransient<UserAgentMiddleware>();
        return services;
    }

    private static IHttpClientBuilder AddDefaultEcmClientHandler(
        this IHttpClientBuilder builder,
        EcmClientConfiguration ecmClientConfig,
        System.Collections.Generic.IEnumerable<TimeSpan> delay)
    {
        // Handlers run outermost first, in the order they are added. The correlation and
        // user-agent handlers therefore run once per call, while the policy handler repeats only
        // the inner send. 409 Conflict is retried alongside 5xx, 408 and network failures.
        return builder.AddHttpMessageHandler<CorrelationIdMiddleware>()
            .AddHttpMessageHandler<UserAgentMiddleware>()
            .ConfigurePrimaryHttpMessageHandler(p =>
            {
                var store = p.GetRequiredService<ICertificateStore>();
                var crt = store.GetClientCertificate();
                return new HttpClientHandler
                {
                    ClientCertificates =
                    {
                        crt
                    }
                };
            })
            .SetHandlerLifetime(ecmClientConfig.HttpClientLifetime)
            .AddPolicyHandler(HttpPolicyExtensions
                .HandleTransientHttpError()
                .OrResult(r => r.StatusCode == HttpStatusCode.Conflict)
                .WaitAndRetryAsync(delay));
    }
}
