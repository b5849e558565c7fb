/*
 * Settable request data that names an agent by id and machine id, plus a certificate serial
 * number.
 */
using System.Diagnostics.CodeAnalysis;

namespace PELRAVEL.EL.AgentRegistration.Cli.Models.Requests;

[ExcludeFromCodeCoverage]
public class CompleteAgentRegistrationRequestInternal
{
	public Guid Id { get; set; }
	public Guid MachineId { get; set; }
	public string? CertificateSerialNumber { get; set; }
}
