/*
 * Base message type holding only an Id; GetMessagesResponse extends it.
 */
namespace PELRAVEL.EL.AgentManagement.Domain.Responses.Messages;

public class BaseMessageResponse
{
    public Guid Id { get; set; }
}
