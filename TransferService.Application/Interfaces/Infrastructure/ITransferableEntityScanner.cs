using System.Collections.Generic;
using System.Threading.Tasks;
using TransferService.Application.Models;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.Devices;
using TransferService.Application.Models.TransferableEntities.PublicKeys;
using TransferService.Application.Models.TransferableEntities.RecordingEvents;
using TransferService.Application.Models.TransferableEntities.StateCaptures;

namespace TransferService.Application.Interfaces.Infrastructure;

/// <summary>
/// Scans the Data folder of a USB drive. Check that the folder exists before using the Get methods.
/// </summary>
public interface ITransferableEntityScanner
{
    /// <summary>
    /// Checks whether the "Data" folder exists
    /// </summary>
    bool CheckTransferableDataFolderExists(string rootFolderPath);

    /// <summary>
    /// Gets the device sub-folders under the data folder
    /// </summary>
    /// <param name="rootFolderPath"></param>
    IEnumerable<DeviceDirectory> GetDeviceDirectories(string rootFolderPath);

    /// <summary>
    /// Gets device registrations
    /// </summary>
    Task<TransferableEntityList<DeviceRegistration>> GetDeviceRegistrationsAsync(IEnumerable<DeviceDirectory> deviceDirectories);

    /// <summary>
    /// Gets recording events
    /// </summary>
    Task<TransferableEntityList<RecordingEvent>> GetRecordingEventsAsync(IEnumerable<DeviceDirectory> deviceDirectories);

    /// <summary>
    /// Gets status requests
    /// </summary>
    Task<List<StatusRequest>> GetStatusRequestsAsync(string rootDirectory, IEnumerable<DeviceDirectory> deviceDirectories);

    /// <summary>
    /// Gets DVR public keys
    /// </summary>
    Task<TransferableEntityList<DvrPublicKey>> GetDvrPublicKeysAsync(IEnumerable<DeviceDirectory> deviceDirectories);

    /// <summary>
    /// Gets state captures
    /// </summary>
    Task<TransferableEntityList<StateCapture>> GetStateCapturesAsync(IEnumerable<DeviceDirectory> deviceDirectories);
}
