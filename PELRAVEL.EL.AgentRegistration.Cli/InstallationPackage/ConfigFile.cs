/*
 * Settable holder for installation settings: agency id, base URI, agent type, on-premise flag and
 * a read-only CSR template dictionary.
 */
using System.Text.Json;
using PELRAVEL.EL.AgentRegistration.Cli.Models;

namespace PELRAVEL.EL.AgentRegistration.Cli.InstallationPackage;

internal class ConfigFile
{
	public Guid AgencyId { get; set; }
	public string BaseUri { get; set; }
	public AgentType AgentType { get; set; }
	public bool IsOnPremise { get; set; }
	public IReadOnlyDictionary<string, string> CsrTemplate { get; set; }
}
