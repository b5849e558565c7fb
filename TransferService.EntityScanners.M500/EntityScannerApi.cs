/*
 * Exposes the scanning of one root folder as a single entry point by forwarding each request to a
 * dedicated scanner injected through the constructor. A caller first checks that the data
 * directory exists, then gets the device directories, and passes that same sequence to each entity
 * method; the status request method also takes the root. The class keeps no state beyond the
 * scanner references, and each method returns its scanner's result unchanged.
 */
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Models;
using TransferService.Application.Models.TransferableEntities.Devices;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.PublicKeys;
using TransferService.Application.Models.TransferableEntities.RecordingEvents;
using TransferService.Application.Models.TransferableEntities.StateCaptures;
using TransferService.EntityScanners.M500.Interfaces;
using Constants = TransferService.EntityScanners.M500.Constants;

namespace TransferService.EntityScanners.M500;

internal class EntityScannerApi(
    IRecordingEventScanner recordingEventScanner,
    IStateCaptureScanner stateCaptureScanner,
    IDvrPublicKeyScanner dvrPublicKeyScanner,
    IStatusRequestScanner statusRequestScanner,
    IDeviceRegistrationScanner deviceRegistrationScanner,
    IDeviceDirectoryScanner deviceDirectoryScanner)
    : ITransferableEntityScanner
{
    /// <summary>
    /// Every dependency is checked here, so a null one throws ArgumentNullException when the object
    /// is built rather than at the first scan call.
    /// </summary>
    private readonly IRecordingEventScanner _recordingEventScanner =
        recordingEventScanner ?? throw new ArgumentNullException(nameof(recordingEventScanner));

    private readonly IStateCaptureScanner _stateCaptureScanner =
        stateCaptureScanner ?? throw new ArgumentNullException(nameof(stateCaptureScanner));

    private readonly IDvrPublicKeyScanner _dvrPublicKeyScanner =
        dvrPublicKeyScanner ?? throw new ArgumentNullException(nameof(dvrPublicKeyScanner));

    private readonly IStatusRequestScanner _statusRequestScanner =
        statusRequestScanner ?? throw new ArgumentNullException(nameof(statusRequestScanner));

    private readonly IDeviceRegistrationScanner _deviceRegistrationScanner =
        deviceRegistrationScanner ?? throw new ArgumentNullException(nameof(deviceRegistrationScanner));

    private readonly IDeviceDirectoryScanner _deviceDirectoryScanner =
        deviceDirectoryScanner ?? throw new ArgumentNullException(nameof(deviceDirectoryScanner));

    /// <summary>
    /// DeviceFolderScanner lists this same folder, so checking first avoids the exception
    /// Directory.GetDirectories throws when it is absent.
    /// </summary>
    public bool CheckTransferableDataFolderExists(string rootFolderPath)
    {
        return Directory.Exists(Path.Combine(rootFolderPath,
            Constants.DirectoryNames.DataDirectory));
    }
    
    /// <summary>
    /// With DeviceFolderScanner the result is lazy, so each method it is passed to enumerates it
    /// again.
    /// </summary>
    public IEnumerable<DeviceDirectory> GetDeviceDirectories(string rootFolderPath)
    {
        return _deviceDirectoryScanner.GetDeviceDirectories(rootFolderPath);
    }
    
    public async Task<TransferableEntityList<RecordingEvent>> GetRecordingEventsAsync(
        IEnumerable<DeviceDirectory> deviceDirectories)
    {
        return await _recordingEventScanner.FindRecordingEvents(deviceDirectories);
    }

    public async Task<TransferableEntityList<StateCapture>> GetStateCapturesAsync(
        IEnumerable<DeviceDirectory> deviceDirectories)
    {
        return await _stateCaptureScanner.FindStateCapturesAsync(deviceDirectories);
    }

    public async Task<TransferableEntityList<DvrPublicKey>> GetDvrPublicKeysAsync(
        IEnumerable<DeviceDirectory> deviceDirectories)
    {
        return await _dvrPublicKeyScanner.FindDvrPublicKeysAsync(deviceDirectories);
    }

    /// <summary>
    /// Unlike the other methods, this one returns a plain List and needs the root folder as well as
    /// the device directories.
    /// </summary>
    public async Task<List<StatusRequest>> GetStatusRequestsAsync(string rootDirectory,
        IEnumerable<DeviceDirectory> deviceDirectories)
    {
        return await _statusRequestScanner.FindStatusRequestsAsync(rootDirectory, deviceDirectories);
    }

    public async Task<TransferableEntityList<DeviceRegistration>> GetDeviceRegistrationsAsync(
        IEnumerable<DeviceDirectory> deviceDirectories)
    {
        return await _deviceRegistrationScanner.FindDeviceRegistrationsAsync(deviceDirectories);
    }
}
