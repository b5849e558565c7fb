/*
 * Adds nothing to AgentProvisioning, so list items carry no AccessCode.
 */
namespace PELRAVEL.EL.AgentManagement.Domain.Responses.AgentProvisioning;

public class GetAgentProvisioningListItemResponse : AgentProvisioning
{
}
