using System.Threading.Tasks;
using TransferService.Application.Models.TransferableEntities.RecordingEvents;

namespace TransferService.Application.Interfaces.Application.Processors;

/// <summary>
/// The serial number decides which certificate the upload uses, so it must belong to the device
/// that recorded the event.
/// </summary>
public interface IAssetProcessor
{
    /// <summary>
    /// Upload an asset file to the server
    /// </summary>
    /// <param name="serialNumber">The serial number of the device owner of the event. Useful for when we need to determine whether we should be using a DVR certificate or an ECM certificate.</param>
    /// <param name="asset">The asset to be uploaded</param>
    /// <param name="reid">The REID of the associated event</param>
    Task UploadAssetAsync(string serialNumber, RecordingEventAsset asset, string reid);
}
