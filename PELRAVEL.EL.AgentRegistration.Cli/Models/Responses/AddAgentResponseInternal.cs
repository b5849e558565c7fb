/*
 * Agent record built by MapAddAgentResponse, which also supplies the inherited correlation id.
 */
using System.Diagnostics.CodeAnalysis;
using PELRAVEL.EL.AgentManagement.Domain.Responses.Agent;

namespace PELRAVEL.EL.AgentRegistration.Cli.Models.Responses;

[ExcludeFromCodeCoverage]
public class AddAgentResponseInternal: ResponseBase
{
	public Guid Id { get; set; }
	public string? FriendlyName { get; set; }
	public string? MachineName { get; set; }
	public Guid MachineId { get; set; }
	/// <summary>
	/// Filled by a numeric cast from the service's enum.
	/// </summary>
	public AgentType AgentType { get; set; }
	public string? Status { get; set; }
	/// <summary>
	/// This is non-nullable, so it always holds a value once mapped.
	/// </summary>
	public DateTime InstalledOn { get; set; }
}
