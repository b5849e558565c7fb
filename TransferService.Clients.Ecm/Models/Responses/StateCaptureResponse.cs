/*
 * Response giving a state capture's identifier and its status.
 */
using System;
using TransferService.Application.Enumerations;

namespace TransferService.Clients.Ecm.Models.Responses;

public class StateCaptureResponse
{
    public Guid Id { get; set; }
    public StateCaptureStatus Status { get; set; }
}
