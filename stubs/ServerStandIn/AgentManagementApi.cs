// Stand-in for the agent-management API that the registration CLI calls.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using PELRAVEL.EL.AgentManagement.Domain.Enums;
using PELRAVEL.EL.AgentManagement.Domain.Requests.Agent;
using PELRAVEL.EL.AgentManagement.Domain.Responses.Agent;

namespace ServerStandIn;

/// <summary>
/// The agent-management API: agents kept in memory, CSRs signed by a CA made at start.
/// </summary>
public class AgentManagementState
{
    public AgentManagementState(string accessCode)
    {
        AccessCode = accessCode;
        using var caKey = RSA.Create(2048);
        var caRequest = new CertificateRequest("CN=Server Stand-In CA", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        CertificateAuthority = caRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
    }

    public string AccessCode { get; }
    public X509Certificate2 CertificateAuthority { get; }
    public ConcurrentDictionary<Guid, AddAgentResponse> Agents { get; } = new();
}

public static class AgentManagementApi
{
    public static void MapAgentManagement(this WebApplication app, AgentManagementState state)
    {
        app.MapPost("api/agent-management/agent", (HttpRequest request, AddAgentRequest addAgentRequest) =>
        {
            if (request.Headers["x-pelravel-access-code"] != state.AccessCode)
            {
                return Results.Unauthorized();
            }

            var agent = new AddAgentResponse
            {
                Id = Guid.NewGuid(),
                MachineId = Guid.NewGuid(),
                FriendlyName = addAgentRequest.FriendlyName,
                MachineName = addAgentRequest.MachineName,
                AgentType = addAgentRequest.AgentType,
                Status = AgentStatus.Pending,
                InstalledOn = addAgentRequest.InstalledOn ?? DateTime.UtcNow
            };
            state.Agents[agent.Id] = agent;
            return Results.Created($"api/agent-management/agent/{agent.Id}", agent);
        });

        app.MapPost("api/agent-management/agent/sign", (SignAgentRequest signAgentRequest) =>
        {
            if (!state.Agents.TryGetValue(signAgentRequest.Id, out var agent))
            {
                return Results.NotFound();
            }

            var response = new SignAgentResponse { Id = agent.Id, MachineId = agent.MachineId };
            if (signAgentRequest.Csr != null)
            {
                var request = CertificateRequest.LoadSigningRequestPem(signAgentRequest.Csr, HashAlgorithmName.SHA256,
                    CertificateRequestLoadOptions.Default, RSASignaturePadding.Pkcs1);
                var serialNumber = RandomNumberGenerator.GetBytes(16);
                var expiresOn = DateTimeOffset.UtcNow.AddYears(1);
                using var certificate = request.Create(state.CertificateAuthority, DateTimeOffset.UtcNow.AddMinutes(-5), expiresOn, serialNumber);
                response.Certificate = certificate.ExportCertificatePem();
                response.CertificateSerialNumber = certificate.SerialNumber;
                response.ExpiresOn = certificate.NotAfter.ToUniversalTime();
            }
            return Results.Ok(response);
        });

        app.MapPost("api/agent-management/agent/complete", (CompleteAgentRegistrationRequest completeRequest) =>
        {
            if (!state.Agents.TryGetValue(completeRequest.Id, out var agent))
            {
                return Results.NotFound();
            }

            agent.Status = AgentStatus.Active;
            return Results.Ok(new CompleteAgentRegistrationResponse
            {
                Id = agent.Id,
                MachineId = agent.MachineId,
                CertificateSerialNumber = completeRequest.CertificateSerialNumber
            });
        });

        app.MapDelete("api/agent-management/agent/{id:guid}", (Guid id) =>
            state.Agents.TryRemove(id, out _) ? Results.NoContent() : Results.NotFound());
    }
}
