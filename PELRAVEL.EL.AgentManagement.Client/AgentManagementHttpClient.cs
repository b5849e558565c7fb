/*
 * Sends agent lifecycle calls to the agent-management HTTP API: register, sign, complete
 * registration and delete. Each method builds a request through the inherited CreateRequest helper
 * from a relative route, the HTTP method, an optional correlation id and, for posts, a JSON body.
 * It then passes the request to ExecuteAsync with the status code that call expects. Any exception
 * is logged with an operation-specific message and rethrown.
 */
using System.Net;
using System.Net.Http.Json;
using PELRAVEL.EL.AgentManagement.Client.Extensions;
using PELRAVEL.EL.AgentManagement.Client.Interfaces;
using PELRAVEL.EL.AgentManagement.Client.Models;
using PELRAVEL.EL.AgentManagement.Client.Wrappers;
using Microsoft.Extensions.Logging;
using PELRAVEL.EL.AgentManagement.Domain.Requests.Agent;
using PELRAVEL.EL.AgentManagement.Domain.Responses.Agent;

namespace PELRAVEL.EL.AgentManagement.Client;

/// <summary>
/// The HttpClient goes to the base wrapper; this class keeps only the logger, for failure
/// reporting.
/// </summary>
public class AgentManagementHttpClient(HttpClient httpClient, ILogger<AgentManagementHttpClient> logger)
    : HttpClientWrapper(httpClient),
        IAgentManagementHttpClient
{
    private readonly ILogger<AgentManagementHttpClient> _logger = logger;

    public async Task<Response<AddAgentResponse>> RegisterAgent(AddAgentRequest addAgentRequest,
        string code, string? correlationId = null)
    {
        try
        {
            var jsonContent = GetJsonContent(addAgentRequest);

            var request = CreateRequest("api/agent-management/agent", HttpMethod.Post, correlationId, jsonContent);
            // The access code travels as a request header, not in the JSON body; the sign and
            // complete calls add it the same way.
            request.Headers.Add("x-pelravel-access-code", code);

            // Registration expects Created, unlike the OK expected by the sign and complete calls.
            return await ExecuteAsync<AddAgentResponse>(request, HttpStatusCode.Created);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to register agent");
            // A bare throw keeps the original stack trace after logging.
            throw;
        }
    }

    public async Task<Response<SignAgentResponse>> SignAgent(SignAgentRequest signAgentRequest, string code,
        string? correlationId = null)
    {
        try
        {
            var jsonContent = GetJsonContent(signAgentRequest);

            var request = CreateRequest("api/agent-management/agent/sign", HttpMethod.Post, correlationId,
                jsonContent);
            request.Headers.Add("x-pelravel-access-code", code);

            return await ExecuteAsync<SignAgentResponse>(request, HttpStatusCode.OK);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to sign agent");
            throw;
        }
    }

    public async Task<Response<CompleteAgentRegistrationResponse>> RegisterAgentCompleted(
        CompleteAgentRegistrationRequest completeAgentRegistrationRequest, string code, string? correlationId = null)
    {
        try
        {
            var jsonContent = GetJsonContent(completeAgentRegistrationRequest);

            var request = CreateRequest("api/agent-management/agent/complete", HttpMethod.Post,
                correlationId,
                jsonContent);
            request.Headers.Add("x-pelravel-access-code", code);

            return await ExecuteAsync<CompleteAgentRegistrationResponse>(request, HttpStatusCode.OK);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to complete registration agent");
            throw;
        }
    }

    public async Task<Response> DeleteAgent(Guid agentId, string? correlationId = null, bool isForced = false)
    {
        try
        {
            var request = CreateRequest($"api/agent-management/agent/{agentId}", HttpMethod.Delete, correlationId);

            // true.ToString() yields "True", so a forced delete sends Force-Delete: True; without
            // the flag the header is absent.
            if (isForced) request.Headers.Add("Force-Delete", true.ToString());

            // Delete expects NoContent and returns a Response with no typed payload.
            return await ExecuteAsync(request, HttpStatusCode.NoContent);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to delete agent");
            throw;
        }
    }
}
