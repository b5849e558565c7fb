/*
 * Settable request data for adding an agent, with a required agent type and optional name, machine
 * and install time.
 */
using System.Diagnostics.CodeAnalysis;

namespace PELRAVEL.EL.AgentRegistration.Cli.Models.Requests;

[ExcludeFromCodeCoverage]
public class AddAgentRequestInternal
{
	public string? FriendlyName { get; set; }
	public DateTime? InstalledOn { get; set; }
	public AgentType AgentType { get; set; }
	public string? MachineName { get; set; }
}
