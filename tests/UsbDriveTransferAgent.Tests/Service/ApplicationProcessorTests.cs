/*
 * Tests for the transfer service processors, all driven through Fake doubles of the ECM client,
 * status tracker, file system and drive monitor. A RecordingEventsProcessor is built from an
 * AssetProcessor and a progress tracker factory, and tests then read back which ECM and status
 * calls were made and in what order. The processors cover recording events, state captures,
 * registration with public keys, and the availability tracker. The class shares a named xUnit
 * collection, so it never runs in parallel with other members of that collection. The device id
 * cache it fills is static.
 */
using Microsoft.Extensions.Logging.Abstractions;
using TransferService.Application.Configuration;
using TransferService.Application.Enumerations;
using TransferService.Application.Exceptions;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Interfaces.Presentation.Status;
using TransferService.Application.Models.Entities;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.Devices;
using TransferService.Application.Models.TransferableEntities.PublicKeys;
using TransferService.Application.Models.TransferableEntities.RecordingEvents;
using TransferService.Application.Models.TransferableEntities.StateCaptures;
using TransferService.Application.Processors;
using TransferService.Application.Trackers;
using UsbDriveTransferAgent.Tests.Helpers;

namespace UsbDriveTransferAgent.Tests.Service;

/// <summary>
/// Classes in this collection run one after another, which matters because
/// DeviceMetadataInMemoryCache is static and is cleared by one test.
/// </summary>
[CollectionDefinition(Name)]
public class DeviceCacheCollection
{
    public const string Name = "Device cache";
}

[Collection(DeviceCacheCollection.Name)]
public class ApplicationProcessorTests
{
    private readonly Fake<IEcmClient> _ecm = Fake<IEcmClient>.Create();
    private readonly Fake<IStatusTracker> _status = Fake<IStatusTracker>.Create();
    private readonly Fake<IFileSystemHandler> _fileSystem = Fake<IFileSystemHandler>.Create();
    private readonly Fake<IUsbDriveMonitor> _monitor = Fake<IUsbDriveMonitor>.Create();
    private EventHandler<UsbDriveInfo> _driveDisconnected;

    public ApplicationProcessorTests()
    {
        // Catches the handler passed to DriveDisconnected's add accessor, so a test can raise the
        // disconnect itself.
        _monitor.Handlers["add_DriveDisconnected"] = args => _driveDisconnected = (EventHandler<UsbDriveInfo>)args[0];
        _status.Object.CurrentUsbDrive = new UsbDriveInfo("E:", _monitor.Object);
        // By default metadata answers Incomplete, so asset uploads go ahead. Each asset upload
        // returns its asset marked Complete.
        _ecm.Handlers[nameof(IEcmClient.UploadRecordingEventMetadataAsync)] = _ => Task.FromResult(RecordingEventStatus.Incomplete);
        _ecm.Handlers[nameof(IEcmClient.UploadAssetFileAsync)] = args => Task.FromResult(Completed((RecordingEventAsset)args[2]));
    }

    private static RecordingEventAsset Completed(RecordingEventAsset asset)
    {
        asset.Status = AssetStatus.Complete;
        return asset;
    }

    private RecordingEventsProcessor EventsProcessor(int maxParallelAssetUploads = 2)
    {
        var configuration = new RecordingEventsUploadConfiguration
        {
            MaxParallelAssetUploads = maxParallelAssetUploads, GetAssetStatusMaxRetryAttempt = 2, GetAssetStatusDelay = TimeSpan.FromMilliseconds(1)
        };
        var trackers = new ProgressTrackerFactory(_status.Object);
        var assets = new AssetProcessor(NullLogger<AssetProcessor>.Instance, _ecm.Object, _status.Object, trackers, configuration);
        return new RecordingEventsProcessor(NullLogger<RecordingEventsProcessor>.Instance, _ecm.Object, _status.Object, _fileSystem.Object,
            trackers, assets, configuration);
    }

    private static RecordingEvent Event(string reid, int assetCount = 1, bool withFiles = true) => new()
    {
        Reid = reid,
        DeviceSerial = "SN1",
        ContainingFolder = Path.Combine("/drive", "Data", "SN1", "recordingEvents", reid),
        MetadataFile = new FileDescriptor(1, $"/drive/Data/SN1/recordingEvents/{reid}/{reid}.json.zip"),
        Assets = Enumerable.Range(0, assetCount).Select(i => new RecordingEventAsset
        {
            Index = i + 2,
            FileDescriptor = withFiles ? new FileDescriptor(2, $"/drive/asset{i}.mp4") : null
        }).ToList()
    };

    /// <summary>
    /// Groups UpdateEventList calls by reid (argument 0) and keeps the status (argument 1) from the
    /// last call. For example, calls (R1, Uploading) then (R1, Uploaded) give R1 → Uploaded.
    /// </summary>
    private Dictionary<string, UploadStatus> FinalEventStatuses() =>
        _status.CallsTo(nameof(IStatusTracker.UpdateEventList)).GroupBy(a => (string)a[0]).ToDictionary(g => g.Key, g => (UploadStatus)g.Last()[1]);

    private static TransferableEntityList<RecordingEvent> List(params RecordingEvent[] events)
    {
        var list = new TransferableEntityList<RecordingEvent>();
        foreach (var recordingEvent in events) list.Add(recordingEvent);
        return list;
    }

    [Fact]
    public async Task EventAlreadyCompleteSkipsItsAssets()
    {
        // With the metadata already Complete, the processor skips every asset. It downloads the
        // status file once, marks the event Uploaded and removes the event folder.
        _ecm.Handlers[nameof(IEcmClient.UploadRecordingEventMetadataAsync)] = _ => Task.FromResult(RecordingEventStatus.Complete);
        var recordingEvent = Event("R1", 3);

        await EventsProcessor().UploadRecordingEventsAsync(List(recordingEvent));

        Assert.Empty(_ecm.CallsTo(nameof(IEcmClient.UploadAssetFileAsync)));
        Assert.Single(_ecm.CallsTo(nameof(IEcmClient.DownloadEventStatusFileAsync)));
        Assert.Equal(UploadStatus.Uploaded, FinalEventStatuses()["R1"]);
        Assert.Equal(recordingEvent.ContainingFolder, Assert.Single(_fileSystem.CallsTo(nameof(IFileSystemHandler.RemoveDirectory)))[0]);
    }

    [Fact]
    public async Task AssetWithoutFileFailsItsEventAndTheNextGoesOn()
    {
        // R1's asset has no file descriptor. R1 ends in Error while R2 still uploads, and only one
        // folder is removed, which leaves R1's folder in place.
        await EventsProcessor().UploadRecordingEventsAsync(List(Event("R1", 1, withFiles: false), Event("R2")));

        Assert.Equal(UploadStatus.Error, FinalEventStatuses()["R1"]);
        Assert.Equal(UploadStatus.Uploaded, FinalEventStatuses()["R2"]);
        Assert.Single(_fileSystem.CallsTo(nameof(IFileSystemHandler.RemoveDirectory)));
    }

    [Fact]
    public async Task IncompleteAssetIsSentAgain()
    {
        // The first upload reports Incomplete and the second Complete, so the asset is sent
        // exactly twice.
        var answers = new Queue<AssetStatus>(new[] { AssetStatus.Incomplete, AssetStatus.Complete });
        _ecm.Handlers[nameof(IEcmClient.UploadAssetFileAsync)] = args =>
        {
            var asset = (RecordingEventAsset)args[2];
            asset.Status = answers.Dequeue();
            return Task.FromResult(asset);
        };

        await EventsProcessor().UploadRecordingEventsAsync(List(Event("R1")));

        Assert.Equal(2, _ecm.CallsTo(nameof(IEcmClient.UploadAssetFileAsync)).Count());
        Assert.Equal(UploadStatus.Uploaded, FinalEventStatuses()["R1"]);
    }

    [Fact]
    public async Task DriveRemovedMidRunAbortsTheRest()
    {
        _ecm.Handlers[nameof(IEcmClient.CreateStateCaptureAsync)] = _ =>
        {
            // Raises the captured disconnect before failing the first capture. The processor must
            // then abort instead of trying C2 and C3, and report all three as Aborted.
            _driveDisconnected(_monitor.Object, new UsbDriveInfo("E:"));
            return Task.FromException<StateCaptureAsset>(new IOException("drive gone"));
        };
        var captures = new TransferableEntityList<StateCapture>();
        foreach (var name in new[] { "C1", "C2", "C3" }) captures.Add(new StateCapture { DeviceSerial = "SN1", FileDescriptor = new FileDescriptor(1, $"/drive/{name}.zip") });

        await Assert.ThrowsAsync<ProcessAbortedException>(() => new StateCaptureProcessor(NullLogger<StateCaptureProcessor>.Instance, _ecm.Object,
            _status.Object, _fileSystem.Object, new ProgressTrackerFactory(_status.Object)).UploadStateCapturesAsync(captures));

        Assert.Equal(new[] { ("C1.zip", UploadStatus.Aborted), ("C2.zip", UploadStatus.Aborted), ("C3.zip", UploadStatus.Aborted) },
            _status.CallsTo(nameof(IStatusTracker.UpdateStateCaptureList)).GroupBy(a => (string)a[0]).Select(g => (g.Key, (UploadStatus)g.Last()[1])));
    }

    [Fact]
    public async Task TransientFailureSuspendsAndIsRethrown()
    {
        // Every asset upload fails transiently. R1 is left Suspended, the exception propagates,
        // and R2 is never reported.
        _ecm.Handlers[nameof(IEcmClient.UploadAssetFileAsync)] = _ => Task.FromException<RecordingEventAsset>(new TransientEcmAvailabilityErrorException("down"));

        await Assert.ThrowsAsync<TransientEcmAvailabilityErrorException>(() => EventsProcessor().UploadRecordingEventsAsync(List(Event("R1"), Event("R2"))));

        Assert.Equal(UploadStatus.Suspended, FinalEventStatuses()["R1"]);
        Assert.False(FinalEventStatuses().ContainsKey("R2"));
    }

    [Fact]
    public async Task AssetUploadsStayWithinTheParallelCap()
    {
        var running = 0;
        var mostRunning = 0;
        // Task.Run makes each upload overlap the others. The 30 ms delay keeps them running long
        // enough for the peak count to reach the cap.
        _ecm.Handlers[nameof(IEcmClient.UploadAssetFileAsync)] = args => Task.Run(async () =>
        {
            mostRunning = Math.Max(mostRunning, Interlocked.Increment(ref running));
            await Task.Delay(30);
            Interlocked.Decrement(ref running);
            return Completed((RecordingEventAsset)args[2]);
        });

        await EventsProcessor(maxParallelAssetUploads: 2).UploadRecordingEventsAsync(List(Event("R1", 6)));

        Assert.Equal(6, _ecm.CallsTo(nameof(IEcmClient.UploadAssetFileAsync)).Count());
        // Six assets with a cap of 2 must reach exactly 2 concurrent uploads and never more.
        Assert.Equal(2, mostRunning);
    }

    [Fact]
    public void FileTrackerReportsPercentAndBytesSincePreviousReport()
    {
        var tracker = new ProgressTrackerFactory(_status.Object).CreateFileProgressTracker(3, 1m);

        tracker.HandleHttpSendProgressEvent(3, 256);
        tracker.HandleHttpSendProgressEvent(3, 1024);

        // Each row is (file index, percent, bytes). The byte value is the difference from the
        // previous report: after 256 and then 1024, the second row carries 1024 − 256 = 768.
        Assert.Equal(new[] { (3, 25, 256L), (3, 100, 768L) },
            _status.CallsTo(nameof(IStatusTracker.UpsertFileTransfer)).Select(a => ((int)a[0], (int)a[1], (long)a[2])));
    }

    [Fact]
    public async Task RegistrationCachesDeviceIdsAndOneDevicesKeyFailureDoesNotStopTheOthers()
    {
        var deviceId = Guid.NewGuid();
        _ecm.Handlers[nameof(IEcmClient.UploadRegistrationMetadataAsync)] = args =>
        {
            ((DeviceRegistration)args[0]).DeviceId = deviceId;
            return Task.CompletedTask;
        };
        _ecm.Handlers[nameof(IEcmClient.DownloadELPublicKeyAsync)] = args =>
            (string)args[1] == "SN-A" ? Task.FromException(new EcmClientException("refused")) : Task.CompletedTask;
        var devices = new TransferableEntityList<DeviceRegistration> { new() { SerialNumber = "SN-A" }, new() { SerialNumber = "SN-B" } };

        await new RegistrationProcessor(NullLogger<RegistrationProcessor>.Instance, _ecm.Object).UploadDeviceRegistrationsAsync(devices);
        await new PublicKeyProcessor(NullLogger<PublicKeyProcessor>.Instance, _ecm.Object, _status.Object).DownloadELPublicKeyAsync(devices, "/drive");

        // DvrPublicKey resolves SN-B's id from the cache filled during registration.
        Assert.Equal(deviceId, new DvrPublicKey { DeviceSerial = "SN-B" }.GetDeviceId());
        Assert.Equal(Path.Combine("/drive", "DVR", "SN-B", "elPublicKey.zip"), _ecm.CallsTo(nameof(IEcmClient.DownloadELPublicKeyAsync)).Last()[0]);
        // Clears the static cache so later tests in the collection start empty.
        TransferService.Application.Cache.DeviceMetadataInMemoryCache.Clear();
    }

    [Fact]
    public async Task AvailabilityTrackerFollowsTheHealthCheck()
    {
        var answers = new Queue<bool>(new[] { false, true });
        // The first health check fails and later ones succeed, so the tracker reports offline
        // before connected.
        _ecm.Handlers[nameof(IEcmClient.HealthCheck)] = _ => Task.FromResult(answers.Count > 0 ? answers.Dequeue() : true);
        var tracker = new EcmAvailabilityTracker(NullLogger<EcmAvailabilityTracker>.Instance, _ecm.Object, _status.Object,
            new EcmAvailabilityTrackerConfiguration { DelayDuration = TimeSpan.FromMilliseconds(10) });
        using var cancellation = new CancellationTokenSource();

        tracker.Start(cancellation.Token);
        await Task.Delay(200);
        cancellation.Cancel();

        Assert.True(tracker.IsConnected);
        Assert.Equal(new[] { nameof(IStatusTracker.ServerOffline), nameof(IStatusTracker.ServerConnected) },
            _status.Calls.Select(c => c.Name).Where(n => n.StartsWith("Server")).Distinct());
    }
}
