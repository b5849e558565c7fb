// Stand-in for the agent-management and ECM servers: builds the one web application that serves both.
namespace ServerStandIn;

/// <summary>
/// Builds the stand-in web application; tests start it in-process on a free loopback port.
/// </summary>
public static class StandIn
{
    public const string CorrelationIdHeader = "x-pelravel-correlation-id";

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.AddSingleton(new AgentManagementState(builder.Configuration["AccessCode"] ?? string.Empty));
        builder.Services.AddSingleton(new EcmState(builder.Configuration["DataFolder"]));
        var app = builder.Build();

        // The correlation id comes back on every response.
        app.Use(async (context, next) =>
        {
            if (context.Request.Headers.TryGetValue(CorrelationIdHeader, out var correlationId))
            {
                context.Response.Headers[CorrelationIdHeader] = correlationId;
            }
            await next();
        });

        app.MapAgentManagement(app.Services.GetRequiredService<AgentManagementState>());
        app.MapEcm(app.Services.GetRequiredService<EcmState>());
        return app;
    }
}
