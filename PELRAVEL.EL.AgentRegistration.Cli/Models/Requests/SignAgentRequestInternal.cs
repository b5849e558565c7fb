/*
 * Settable request data that names an agent by id and machine id, plus CSR text.
 */
using System.Diagnostics.CodeAnalysis;
namespace PELRAVEL.EL.AgentRegistration.Cli.Models.Requests;

[ExcludeFromCodeCoverage]
public class SignAgentRequestInternal
{
	public Guid Id { get; set; }
	public Guid MachineId { get; set; }
	public string? Csr { get; set; }
}
