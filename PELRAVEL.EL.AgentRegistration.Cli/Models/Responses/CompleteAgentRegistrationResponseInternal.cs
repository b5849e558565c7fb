/*
 * Init-only result holding a certificate serial number plus the inherited correlation id.
 */
using System.Diagnostics.CodeAnalysis;

namespace PELRAVEL.EL.AgentRegistration.Cli.Models.Responses;

[ExcludeFromCodeCoverage]
public class CompleteAgentRegistrationResponseInternal : ResponseBase
{
	public string? CertificateSerialNumber { get; init; }

}
