/*
 * Exception that carries the HTTP status code and correlation id of an Agent Management call,
 * alongside the message and any inner exception, and privately keeps an optional problem-details
 * JSON object.
 */
using System;
using System.Net;
using System.Text.Json.Nodes;

namespace PELRAVEL.EL.AgentManagement.Client.Exceptions;

[Serializable]
public class AgentManagementException : Exception
{
    public readonly HttpStatusCode StatusCode;
    public readonly string CorrelationId;
    
    private readonly JsonObject? _problemDetails;
    
    public AgentManagementException(HttpStatusCode statusCode, string message, string correlationId, JsonObject? problemDetails = null, Exception? innerException = null) : base(message, innerException)
    {
        StatusCode = statusCode;
        CorrelationId = correlationId;
        _problemDetails = problemDetails;
    }
}
