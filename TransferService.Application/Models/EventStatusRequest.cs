namespace TransferService.Application.Models;

/// <summary>
/// The model data of an event status request
/// </summary>
public class EventStatusRequest
{
    /// <summary>
    /// Unique identifier of the event
    /// </summary>
    public string Reid { get; set; }

    /// <summary>
    /// Full path to the status file on the usb
    /// </summary>
    public string StatusFilePath { get; set; }
}
