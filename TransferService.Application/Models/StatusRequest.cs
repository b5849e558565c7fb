namespace TransferService.Application.Models;

/// <summary>
/// Stores the data of a status request
/// </summary>
public class StatusRequest
{
    /// <summary>
    /// Serial number of the device
    /// </summary>
    public string DeviceSerialNumber { get; set; }
    /// <summary>
    /// The Reids to request status updates of
    /// </summary>
    public List<EventStatusRequest> Reids { get; set; }
}
