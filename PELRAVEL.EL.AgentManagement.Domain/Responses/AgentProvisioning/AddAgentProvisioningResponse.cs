/*
 * Provisioning data plus the AccessCode, which the list item type omits.
 */
namespace PELRAVEL.EL.AgentManagement.Domain.Responses.AgentProvisioning;

public class AddAgentProvisioningResponse : AgentProvisioning
{
    public string? AccessCode { get; set; }
}
