namespace PELRAVEL.EL.AgentManagement.Client.Models;

/// <summary>
/// None generic body response
/// </summary>
public class Response
{
    /// <summary>
    /// Nullable, since a response may lack a correlation id.
    /// </summary>
    public string? CorrelationId { get; set; }
}
