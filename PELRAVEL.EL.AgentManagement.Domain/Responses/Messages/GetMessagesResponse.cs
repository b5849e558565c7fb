/*
 * Extends BaseMessageResponse with agent, agency and retry Guids plus the integer Retry.
 */
namespace PELRAVEL.EL.AgentManagement.Domain.Responses.Messages;

public class GetMessagesResponse : BaseMessageResponse
{
    public Guid AgentId { get; set; }
    public Guid AgencyId { get; set; }
    public Guid RetryId { get; set; }
    public int Retry { get; set; }
}
