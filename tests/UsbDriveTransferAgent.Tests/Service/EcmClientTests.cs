/*
 * Runs the real IEcmClient against the HTTP server of StandInFixture, using devices built on a
 * fresh TestDrive. ScanDevice registers a device with the server before any upload or download,
 * and device.DeviceId is read only after that registration. The fixture's server is shared by all
 * tests in the class, so each test uses its own serial numbers and reids.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using TransferService.Application.Exceptions;
using TransferService.Application.Interfaces.Application.Trackers;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Models.TransferableEntities.Devices;
using TransferService.Application.Models.TransferableEntities.RecordingEvents;
using TransferService.EntityScanners.M500.Extensions;
using UsbDriveTransferAgent.Tests.Helpers;

namespace UsbDriveTransferAgent.Tests.Service;

/// <summary>
/// Tests in the same xUnit collection do not run in parallel with one another.
/// </summary>
[Collection(DeviceCacheCollection.Name)]
public class EcmClientTests : IClassFixture<StandInFixture>
{
    private readonly ServiceProvider _services;
    private readonly IEcmClient _client;
    private readonly TestDrive _drive = new();

    public EcmClientTests(StandInFixture standIn)
    {
        _services = EcmServices.Create(standIn.BaseUri).AddM500FileScanner().BuildServiceProvider();
        _client = _services.GetRequiredService<IEcmClient>();
    }

    /// <summary>
    /// Records only RefreshProgress calls as (max, current) pairs; every other tracker member does
    /// nothing.
    /// </summary>
    private sealed class Tracker : IFileProgressTracker, IEventStatusProgressTracker
    {
        public readonly List<(int Max, int Current)> Refreshes = new();
        public bool ProcessAborted { get; set; }
        public void HandleHttpSendProgressEvent(int index, ulong transferredBytes) { }
        public void SetFileIndex(int fileIndex, ulong fileSizeInBytes) { }
        public void RefreshProgress(int maxAttempts, int currentAttempt) => Refreshes.Add((maxAttempts, currentAttempt));
        public void StartEventStatusFileRetrieval(int totalFiles, int currentNumber) { }
    }

    /// <summary>
    /// Scans only the given serial, uploads its registration so the server knows the device, then
    /// scans that device's recording events.
    /// </summary>
    private async Task<(DeviceRegistration Device, List<RecordingEvent> Events)> ScanDevice(string serial)
    {
        var scanner = _services.GetRequiredService<ITransferableEntityScanner>();
        var devices = scanner.GetDeviceDirectories(_drive.Root).Where(d => d.SerialNumber == serial).ToList();
        var device = (await scanner.GetDeviceRegistrationsAsync(devices)).Single();
        await _client.UploadRegistrationMetadataAsync(device);
        return (device, (await scanner.GetRecordingEventsAsync(devices)).ToList());
    }

    [Fact]
    public async Task MismatchedHashIsAValidationError()
    {
        _drive.AddDevice("SN-HASH");
        _drive.AddEvent("SN-HASH", "REID-HASH");
        var (device, events) = await ScanDevice("SN-HASH");

        var exception = await Assert.ThrowsAsync<EcmClientException>(() => _client.UploadRecordingEventMetadataAsync(
            "SN-HASH", "REID-HASH", events[0].MetadataFile, new Tracker(), "0000", device.DeviceId!.Value));

        Assert.Contains("HASH_MISMATCH", exception.Message);
    }

    [Fact]
    public async Task StatusDownloadForcesItsLastAttemptAndTreatsNotFoundAsAsked()
    {
        _drive.AddDevice("SN-FORCE");
        _drive.AddEvent("SN-FORCE", "REID-FORCE", false, 10);
        var (device, events) = await ScanDevice("SN-FORCE");
        var recordingEvent = events[0];
        // The real hash is uploaded first so that a status file exists to download.
        await _client.UploadRecordingEventMetadataAsync("SN-FORCE", recordingEvent.Reid, recordingEvent.MetadataFile, new Tracker(), recordingEvent.MetadataTransferHash, device.DeviceId!.Value);
        var forced = new Tracker();
        var notFoundAsError = new Tracker();
        var notFoundTolerated = new Tracker();

        // The asset never came: two plain attempts answer 204, the forced third one gives the file.
        await _client.DownloadEventStatusFileAsync(recordingEvent.Reid, recordingEvent.GetStatusFileFullPath(), "SN-FORCE", forced);
        // With the trailing true, an unknown reid fails at once without any RefreshProgress call.
        await Assert.ThrowsAsync<EcmClientException>(() => _client.DownloadEventStatusFileAsync("UNKNOWN", Path.Combine(_drive.Root, "x.zip"), "SN-FORCE", notFoundAsError, true));
        // Without that flag an unknown reid still throws, but only after three attempts reported
        // as (2,1), (2,2) and (2,3).
        await Assert.ThrowsAsync<EcmClientException>(() => _client.DownloadEventStatusFileAsync("UNKNOWN", Path.Combine(_drive.Root, "x.zip"), "SN-FORCE", notFoundTolerated));

        // Two plain attempts report (2,1) and (2,2), and the forced last attempt reports (2,2)
        // again; the file it gets says Incomplete.
        Assert.Equal(new[] { (2, 1), (2, 2), (2, 2) }, forced.Refreshes);
        Assert.Contains("\"status\":\"Incomplete\"", TestDrive.ReadZip(recordingEvent.GetStatusFileFullPath()));
        Assert.Empty(notFoundAsError.Refreshes);
        Assert.Equal(new[] { (2, 1), (2, 2), (2, 3) }, notFoundTolerated.Refreshes);
    }

    [Fact]
    public async Task MissingConfigurationIsAnError()
    {
        _drive.AddDevice("SN-NO-CONFIG");
        var (device, _) = await ScanDevice("SN-NO-CONFIG");
        var configPath = Path.Combine(_drive.DvrPath("SN-NO-CONFIG"), "config.zip");

        await Assert.ThrowsAsync<EcmClientException>(() => _client.DownloadConfigAsync(device.DeviceId!.Value, "SN-NO-CONFIG", configPath));

        // A failed config download must not leave a config.zip on the drive.
        Assert.False(File.Exists(configPath));
    }

    [Fact]
    public async Task UnreachableEcmIsTransient()
    {
        // Binding to port 0 gets a free port from the OS, and stopping the listener leaves nothing
        // answering there.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var client = EcmServices.Create(new Uri($"http://127.0.0.1:{closedPort}/")).BuildServiceProvider().GetRequiredService<IEcmClient>();

        // A refused connection surfaces as TransientEcmAvailabilityErrorException.
        await Assert.ThrowsAsync<TransientEcmAvailabilityErrorException>(() => client.UploadRegistrationMetadataAsync(new DeviceRegistration { SerialNumber = "SN" }));
        // HealthCheck returns false instead of throwing when the server is unreachable, and true
        // for the fixture's client.
        Assert.False(await client.HealthCheck());
        Assert.True(await _client.HealthCheck());
    }
}
