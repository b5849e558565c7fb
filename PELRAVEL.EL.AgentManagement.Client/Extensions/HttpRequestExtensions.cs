/*
 * Chainable helpers that fill in an outgoing request and return the same instance, so a body and
 * correlation header attach in one expression.
 */
using System.Net.Http;

namespace PELRAVEL.EL.AgentManagement.Client.Extensions;

internal static class HttpRequestExtensions
{
    internal static HttpRequestMessage AddContent(this HttpRequestMessage request, HttpContent? content)
    {
        // Null content leaves any existing request content untouched.
        if (content != null)
        {
            request.Content = content;
        }

        return request;
    }
    
    internal static HttpRequestMessage AddCorrelationId(this HttpRequestMessage request, string? correlationId)
    {
        request.Headers.Add("x-pelravel-correlation-id", correlationId);

        return request;
    }
}
