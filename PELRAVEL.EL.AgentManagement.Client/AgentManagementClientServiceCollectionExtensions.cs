/*
 * Registers a typed HTTP client for IAgentManagementHttpClient whose base address is taken from
 * AgentManagementClientSettings, and whose primary handler is an AgentManagementHttpClientHandler
 * built from those same settings plus an IAgentManagementClientSettingsDecryptor. The decryptor is
 * optional, and GetService passes null when none is registered. The settings are required, so
 * creating the client throws if they are missing from the container.
 */
using Microsoft.Extensions.DependencyInjection;
using PELRAVEL.EL.AgentManagement.Client.Interfaces;
using PELRAVEL.EL.AgentManagement.Client.Setup;

namespace PELRAVEL.EL.AgentManagement.Client;

public static class AgentManagementClientServiceCollectionExtensions
{
    /// <summary>
    /// Registers the typed agent-management client; the caller registers AgentManagementClientSettings.
    /// </summary>
    public static IHttpClientBuilder AddAgentManagementClient(this IServiceCollection services) =>
        services.AddHttpClient<IAgentManagementHttpClient, AgentManagementHttpClient>((sp, client) =>
                client.BaseAddress = sp.GetRequiredService<AgentManagementClientSettings>().BaseUrl)
            .ConfigurePrimaryHttpMessageHandler(sp => new AgentManagementHttpClientHandler(
                sp.GetRequiredService<AgentManagementClientSettings>(), sp.GetService<IAgentManagementClientSettingsDecryptor>()));
}
