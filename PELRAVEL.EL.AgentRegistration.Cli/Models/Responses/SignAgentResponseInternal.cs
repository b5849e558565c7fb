/*
 * Init-only signing result from MapSignAgentResponse, holding the certificate, its serial number
 * and expiry, and the agent identifiers.
 */
using System.Diagnostics.CodeAnalysis;


namespace PELRAVEL.EL.AgentRegistration.Cli.Models.Responses;

[ExcludeFromCodeCoverage]
public class SignAgentResponseInternal : ResponseBase
{
	public Guid Id { get; init; }
	public Guid MachineId { get; init; }
	public string? Certificate { get; init; }
	public DateTime ExpiresOn { get; init; }
	public string? CertificateSerialNumber { get; init; }
	/// <summary>
	/// Only this property can be set after construction, and MapSignAgentResponse leaves it null.
	/// </summary>
	public byte[]? PrivateKey { get; set; }
}
