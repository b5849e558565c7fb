/*
 * Sends requests through one injected HttpClient and wraps each answer in a Response carrying the
 * correlation id read from the response, plus the deserialized body for the generic variant.
 * Subclasses build a request with CreateRequest, optionally using GetJsonContent for the body, and
 * pass it to ExecuteAsync together with the statuses they accept. Every other status raises
 * AgentManagementException. That exception carries the status, the request URI, the correlation id
 * and, if the body parses as a JSON object, that object as problem details.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using PELRAVEL.EL.AgentManagement.Client.Exceptions;
using PELRAVEL.EL.AgentManagement.Client.Extensions;
using PELRAVEL.EL.AgentManagement.Client.Models;

namespace PELRAVEL.EL.AgentManagement.Client.Wrappers;

/// <summary>
/// Base of the typed clients: builds requests and turns any status the caller did not accept into
/// an AgentManagementException.
/// </summary>
public abstract class HttpClientWrapper
{
    private readonly HttpClient _httpClient;

    protected HttpClientWrapper(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>
    /// Attaches the content and then the correlation id through extension methods, and returns the
    /// same message so a subclass can build it in one expression.
    /// </summary>
    protected static HttpRequestMessage CreateRequest(string url, HttpMethod method, string? correlationId, HttpContent? content = null) =>
        new HttpRequestMessage(method, url).AddContent(content).AddCorrelationId(correlationId);

    protected static JsonContent GetJsonContent<T>(T obj) => JsonContent.Create(obj);

    /// <summary>
    /// Validation runs before the body is read, so an error body is never deserialized as T. The
    /// response is disposed when the method returns, after the body and the correlation id have
    /// both been taken from it.
    /// </summary>
    protected async Task<Response<T>> ExecuteAsync<T>(HttpRequestMessage request, params HttpStatusCode[] validStatusCodes)
    {
        using var response = await _httpClient.SendAsync(request);
        await ValidateResponse(request, response, validStatusCodes);
        return new Response<T>
        {
            Body = await response.Content.ReadFromJsonAsync<T>(),
            CorrelationId = response.GetCorrelationId()
        };
    }

    /// <summary>
    /// Same flow as the generic variant, but no body is read, which suits calls whose answer has no
    /// content.
    /// </summary>
    protected async Task<Response> ExecuteAsync(HttpRequestMessage request, params HttpStatusCode[] validStatusCodes)
    {
        using var response = await _httpClient.SendAsync(request);
        await ValidateResponse(request, response, validStatusCodes);
        return new Response { CorrelationId = response.GetCorrelationId() };
    }

    private static async Task ValidateResponse(HttpRequestMessage request, HttpResponseMessage response, HttpStatusCode[] validStatusCodes)
    {
        // The accepted list is matched exactly. If ExecuteAsync is called with no codes, the list
        // is empty, so every status, 200 included, ends in an exception.
        if (validStatusCodes.Contains(response.StatusCode)) return;

        var content = await response.GetContentAsString();
        JsonObject? problemDetails = null;
        try
        {
            // An empty body gives null problem details. A body such as "[1,2]" parses to a
            // JsonArray, and the cast turns it into null as well, so only a top-level JSON object
            // is passed on.
            problemDetails = string.IsNullOrEmpty(content) ? null : JsonNode.Parse(content) as JsonObject;
        }
        catch (System.Text.Json.JsonException)
        {
            // A body that is not JSON carries no problem details.
        }

        throw new AgentManagementException(response.StatusCode, $"Api call failed on: {request.RequestUri} with {response.StatusCode}",
            response.GetCorrelationId(), problemDetails);
    }
}
