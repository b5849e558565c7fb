/*
 * Response describing a device's latest firmware: identifier, version and package URL.
 */
using System;

namespace TransferService.Clients.Ecm.Models.Responses;

public class DeviceLatestFirmwareResponse
{
    public Guid FirmwareId { get; set; }
    public string? Version { get; set; }
    public Uri? PackageDataUrl { get; set; }
}
