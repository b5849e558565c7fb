/*
 * Shared base holding the correlation id copied from a service response.
 */
using System.Diagnostics.CodeAnalysis;

namespace PELRAVEL.EL.AgentRegistration.Cli.Models.Responses;

[ExcludeFromCodeCoverage]
public class ResponseBase
{
	public string? CorrelationId { get; init; }
}
