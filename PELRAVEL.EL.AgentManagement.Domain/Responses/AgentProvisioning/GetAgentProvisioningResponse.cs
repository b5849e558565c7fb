/*
 * Same shape as AddAgentProvisioningResponse: the base provisioning fields plus AccessCode.
 */
namespace PELRAVEL.EL.AgentManagement.Domain.Responses.AgentProvisioning;

public class GetAgentProvisioningResponse : AgentProvisioning
{
    public string? AccessCode { get; set; }
}
