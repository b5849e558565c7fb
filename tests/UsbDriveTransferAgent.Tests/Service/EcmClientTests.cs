using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using ServerStandIn;
using TransferService.Application.Enumerations;
using TransferService.Application.Exceptions;
using TransferService.Application.Interfaces.Application.Trackers;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Models.TransferableEntities.Devices;
using TransferService.Application.Models.TransferableEntities.PublicKeys;
using TransferService.Application.Models.TransferableEntities.RecordingEvents;
using TransferService.Application.Models.TransferableEntities.StateCaptures;
using TransferService.EntityScanners.M500.Extensions;
using UsbDriveTransferAgent.Tests.Helpers;

namespace UsbDriveTransferAgent.Tests.Service;

[Collection(DeviceCacheCollection.Name)]
public class EcmClientTests : IClassFixture<StandInFixture>
{
    private readonly StandInFixture _standIn;
    private readonly ServiceProvider _services;
    private readonly IEcmClient _client;
    private readonly TestDrive _drive = new();

    public EcmClientTests(StandInFixture standIn)
    {
        _standIn = standIn;
        _services = EcmServices.Create(standIn.BaseUri).AddM500FileScanner().BuildServiceProvider();
        _client = _services.GetRequiredService<IEcmClient>();
    }

    private EcmState State => _standIn.GetService<EcmState>();

    private sealed class Tracker : IFileProgressTracker, IEventStatusProgressTracker, IStateCaptureStatusProgressTracker
    {
        public readonly List<(int Max, int Current)> Refreshes = new();
        public ulong LastBytes;
        public bool ProcessAborted { get; set; }
        public void HandleHttpSendProgressEvent(int index, ulong transferredBytes) => LastBytes = transferredBytes;
        public void SetFileIndex(int fileIndex, ulong fileSizeInBytes) { }
        public void RefreshProgress(int maxAttempts, int currentAttempt) => Refreshes.Add((maxAttempts, currentAttempt));
        public void StartEventStatusFileRetrieval(int totalFiles, int currentNumber) { }
        public void StartStateCaptureStatusFileRetrieval(int totalFiles, int currentNumber) { }
    }

    private async Task<(DeviceRegistration Device, List<RecordingEvent> Events, List<StateCapture> Captures)> ScanDevice(string serial)
    {
        var scanner = _services.GetRequiredService<ITransferableEntityScanner>();
        var devices = scanner.GetDeviceDirectories(_drive.Root).Where(d => d.SerialNumber == serial).ToList();
        var device = (await scanner.GetDeviceRegistrationsAsync(devices)).Single();
        await _client.UploadRegistrationMetadataAsync(device);
        return (device, (await scanner.GetRecordingEventsAsync(devices)).ToList(), (await scanner.GetStateCapturesAsync(devices)).ToList());
    }

    [Fact]
    public async Task RegistersDevicesAndExchangesPublicKeys()
    {
        _drive.AddDevice("SN-KEYS");
        var (device, _, _) = await ScanDevice("SN-KEYS");
        var again = new DeviceRegistration { SerialNumber = "SN-KEYS" };
        await _client.UploadRegistrationMetadataAsync(again);
        var keyPath = Path.Combine(_drive.Root, "DVR", "SN-KEYS", "elPublicKey.zip");

        await _client.UploadDvrPublicKeyFileAsync(new DvrPublicKey
        {
            DeviceSerial = "SN-KEYS",
            FileDescriptor = new(1, Path.Combine(_drive.DevicePath("SN-KEYS"), "icvPublicKey.zip"))
        });
        await _client.DownloadELPublicKeyAsync(keyPath, "SN-KEYS");

        Assert.NotEqual(Guid.Empty, device.DeviceId!.Value);
        Assert.Equal(device.DeviceId, again.DeviceId);
        Assert.True(State.PublicKeys.ContainsKey("SN-KEYS"));
        Assert.Equal(State.ElPublicKeyPem, TestDrive.ReadZip(keyPath));
    }

    [Fact]
    public async Task UploadsRecordingEventWithAssetsAndDownloadsItsStatus()
    {
        _drive.AddDevice("SN-EVENT");
        _drive.AddEvent("SN-EVENT", "REID-EVENT", false, 40_000, 100);
        var (device, events, _) = await ScanDevice("SN-EVENT");
        var recordingEvent = events.Single();
        var tracker = new Tracker();

        var first = await _client.UploadRecordingEventMetadataAsync("SN-EVENT", recordingEvent.Reid, recordingEvent.MetadataFile, tracker, recordingEvent.MetadataTransferHash, device.DeviceId!.Value);
        foreach (var asset in recordingEvent.Assets)
        {
            Assert.Equal(AssetStatus.Complete, (await _client.UploadAssetFileAsync("SN-EVENT", recordingEvent.Reid, asset, tracker)).Status);
        }
        var lastAssetBytes = tracker.LastBytes;
        var second = await _client.UploadRecordingEventMetadataAsync("SN-EVENT", recordingEvent.Reid, recordingEvent.MetadataFile, tracker, recordingEvent.MetadataTransferHash, device.DeviceId!.Value);
        await _client.DownloadEventStatusFileAsync(recordingEvent.Reid, recordingEvent.GetStatusFileFullPath(), "SN-EVENT", tracker);

        Assert.Equal((RecordingEventStatus.Incomplete, RecordingEventStatus.Complete), (first, second));
        Assert.Equal(100UL, lastAssetBytes);
        Assert.Contains("\"status\":\"Complete\"", TestDrive.ReadZip(recordingEvent.GetStatusFileFullPath()));
        Assert.Equal(new[] { (2, 2) }, tracker.Refreshes);
    }

    [Fact]
    public async Task MismatchedHashIsAValidationError()
    {
        _drive.AddDevice("SN-HASH");
        _drive.AddEvent("SN-HASH", "REID-HASH");
        var (device, events, _) = await ScanDevice("SN-HASH");

        var exception = await Assert.ThrowsAsync<EcmClientException>(() => _client.UploadRecordingEventMetadataAsync(
            "SN-HASH", "REID-HASH", events[0].MetadataFile, new Tracker(), "0000", device.DeviceId!.Value));

        Assert.Contains("HASH_MISMATCH", exception.Message);
    }

    [Fact]
    public async Task StatusDownloadForcesItsLastAttemptAndTreatsNotFoundAsAsked()
    {
        _drive.AddDevice("SN-FORCE");
        _drive.AddEvent("SN-FORCE", "REID-FORCE", false, 10);
        var (device, events, _) = await ScanDevice("SN-FORCE");
        var recordingEvent = events[0];
        await _client.UploadRecordingEventMetadataAsync("SN-FORCE", recordingEvent.Reid, recordingEvent.MetadataFile, new Tracker(), recordingEvent.MetadataTransferHash, device.DeviceId!.Value);
        var forced = new Tracker();
        var notFoundAsError = new Tracker();
        var notFoundTolerated = new Tracker();

        // The asset never came: two plain attempts answer 204, the forced third one gives the file.
        await _client.DownloadEventStatusFileAsync(recordingEvent.Reid, recordingEvent.GetStatusFileFullPath(), "SN-FORCE", forced);
        await Assert.ThrowsAsync<EcmClientException>(() => _client.DownloadEventStatusFileAsync("UNKNOWN", Path.Combine(_drive.Root, "x.zip"), "SN-FORCE", notFoundAsError, true));
        await Assert.ThrowsAsync<EcmClientException>(() => _client.DownloadEventStatusFileAsync("UNKNOWN", Path.Combine(_drive.Root, "x.zip"), "SN-FORCE", notFoundTolerated));

        Assert.Equal(new[] { (2, 1), (2, 2), (2, 2) }, forced.Refreshes);
        Assert.Contains("\"status\":\"Incomplete\"", TestDrive.ReadZip(recordingEvent.GetStatusFileFullPath()));
        Assert.Empty(notFoundAsError.Refreshes);
        Assert.Equal(new[] { (2, 1), (2, 2), (2, 3) }, notFoundTolerated.Refreshes);
    }

    [Fact]
    public async Task UploadsStateCaptureAndDownloadsItsStatus()
    {
        _drive.AddDevice("SN-CAPTURE");
        _drive.AddStateCapture("SN-CAPTURE", "1");
        var (device, _, captures) = await ScanDevice("SN-CAPTURE");
        var capture = captures.Single();
        var tracker = new Tracker();

        var created = await _client.CreateStateCaptureAsync("state_capture_1", device.DeviceId!.Value, "SN-CAPTURE");
        var uploaded = await _client.UploadStateCaptureFileAsync(capture, created.Id, tracker);
        await _client.DownloadStateCaptureStatusFileAsync(created.Id, "SN-CAPTURE", capture.GetStatusFileFullPath(), tracker);
        var createdAgain = await _client.CreateStateCaptureAsync("state_capture_1", device.DeviceId!.Value, "SN-CAPTURE");

        Assert.Equal(StateCaptureStatus.Pending, created.Status);
        Assert.Equal(StateCaptureStatus.Complete, uploaded.Status);
        Assert.Equal((created.Id, StateCaptureStatus.Complete), (createdAgain.Id, createdAgain.Status));
        Assert.Contains("\"status\":\"Complete\"", TestDrive.ReadZip(capture.GetStatusFileFullPath()));
    }

    [Fact]
    public async Task DownloadsOfficerListsConfigurationsAndFirmware()
    {
        _drive.AddDevice("SN-DATA", configurationId: "cfg-data");
        var (device, _, _) = await ScanDevice("SN-DATA");
        Directory.CreateDirectory(Path.Combine(_standIn.DataFolder, "officers"));
        Directory.CreateDirectory(Path.Combine(_standIn.DataFolder, "firmware"));
        await File.WriteAllTextAsync(Path.Combine(_standIn.DataFolder, "officers", "cfg-data.zip"), "officers");
        await File.WriteAllTextAsync(Path.Combine(_standIn.DataFolder, "firmware", "9.1.crypt"), "firmware package");
        await File.WriteAllTextAsync(Path.Combine(_standIn.DataFolder, "firmware", "9.1.zip"), "firmware key");
        var fileSystem = _services.GetRequiredService<IFileSystemHandler>();
        var dvr = _drive.DvrPath("SN-DATA");

        await _client.DownloadOfficerListAsync("cfg-data", "SN-DATA", Path.Combine(dvr, "officerList.zip"));
        await Assert.ThrowsAsync<EcmClientException>(() => _client.DownloadConfigAsync(device.DeviceId!.Value, "SN-DATA", Path.Combine(dvr, "config.zip")));
        await Assert.ThrowsAsync<EcmClientException>(() => _client.DownloadConfigAsync(Guid.NewGuid(), "SN-DATA", Path.Combine(dvr, "config.zip")));
        var latest = await _client.GetDeviceLatestFirmwareInfoAsync(device.DeviceId!.Value, "SN-DATA");
        var package = await _client.GetEncryptedFirmwareData(latest.PackageDataUrl, "SN-DATA");
        await _client.DownloadFirmwareKeyPackageAsync(package.GetEncryptedFirmwareKeyUrl, Path.Combine(dvr, "key.zip"), "SN-DATA");

        Assert.Equal("officers", await File.ReadAllTextAsync(Path.Combine(dvr, "officerList.zip")));
        Assert.False(File.Exists(Path.Combine(dvr, "config.zip")));
        Assert.Equal(("9.1", "9.1.crypt", 16UL), (latest.Version, package.FileName, package.FileSize));
        Assert.True(await fileSystem.VerifyCheckSum(Path.Combine(_standIn.DataFolder, "firmware", "9.1.crypt"), package.CheckSum));
        Assert.Equal("firmware key", await File.ReadAllTextAsync(Path.Combine(dvr, "key.zip")));
    }

    [Fact]
    public async Task UnreachableEcmIsTransient()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var client = EcmServices.Create(new Uri($"http://127.0.0.1:{closedPort}/")).BuildServiceProvider().GetRequiredService<IEcmClient>();

        await Assert.ThrowsAsync<TransientEcmAvailabilityErrorException>(() => client.UploadRegistrationMetadataAsync(new DeviceRegistration { SerialNumber = "SN" }));
        Assert.False(await client.HealthCheck());
        Assert.True(await _client.HealthCheck());
    }
}
