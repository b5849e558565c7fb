namespace TransferService.Application.Enumerations;

/// <summary>
/// All possible states that the ECM API server could be in.
/// </summary>
public enum ServerStates
{
    /// <summary>
    /// The server is currently offline and is unavailable.
    /// </summary>
    Offline,

    /// <summary>
    /// The server is online and available.
    /// </summary>
    Connected
}
