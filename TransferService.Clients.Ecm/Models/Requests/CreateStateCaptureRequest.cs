/*
 * Request body naming a device and a file for a state capture.
 */
using System;

namespace TransferService.Clients.Ecm.Models.Requests;

internal class CreateStateCaptureRequest
{
    public Guid DeviceId { get; set; }
    public string FileName { get; set; } = default!;
}
