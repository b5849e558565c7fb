/*
 * Response giving a recording event's identifier and its status.
 */
using System;
using TransferService.Application.Enumerations;

namespace TransferService.Clients.Ecm.Models.Responses;

public class RecordingEventResponse
{
    public Guid IdGuid { get; set; }
    public RecordingEventStatus Status { get; set; }
}
