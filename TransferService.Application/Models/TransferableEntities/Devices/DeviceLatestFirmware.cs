/*
 * Carries a firmware's identifier, version and package address as plain settable data.
 */
namespace TransferService.Application.Models.TransferableEntities.Devices;

public class DeviceLatestFirmware
{
    public Guid FirmwareId { get; set; }

    public string Version { get; set; }

    public Uri PackageDataUrl { get; set; }
}
