/*
 * Shape of status_request.json: a list of events identified by Reid.
 */
namespace TransferService.EntityScanners.M500.Models;
internal class StatusRequestJsonContent
{
    public List<Event> Events { get; set; }
}

internal class Event
{
    public string Reid { get; set; }
}
