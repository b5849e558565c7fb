namespace PELRAVEL.EL.AgentManagement.Client.Models;

/// <summary>
/// Generic body response
/// </summary>
public class Response<T> : Response
{
    /// <summary>
    /// Nullable so a response without a body still carries its correlation id.
    /// </summary>
    public T? Body { get; set; }
}
