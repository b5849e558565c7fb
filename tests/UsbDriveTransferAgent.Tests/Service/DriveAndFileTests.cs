/*
 * Tests the drive and file-system parts of the service in isolation. They cover the M500 scanner
 * reading a TestDrive layout, the priority order of recording events, and UsbDriveMonitor driven
 * by in-memory management-query fakes. They also cover the drive structure validator, checksum
 * checks, file writing with progress and with a retry, and the line-breaking Base64 transform.
 * Every test resolves its service from a new container through Resolve, so tests share only
 * temporary folders on disk.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Models.Entities;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.Firmware;
using TransferService.Application.Models.TransferableEntities.RecordingEvents;
using TransferService.EntityScanners.M500.Extensions;
using TransferService.Os.Windows;
using TransferService.Os.Windows.Wrappers;
using TransferService.Persistence.File;
using TransferService.Persistence.File.Extensions;
using UsbDriveTransferAgent.Tests.Helpers;

namespace UsbDriveTransferAgent.Tests.Service;

public class DriveAndFileTests
{
    /// <summary>
    /// Adds logging to a new ServiceCollection, lets the caller register the code under test, and
    /// resolves T. GetRequiredService throws when the registration call did not provide T, so a
    /// wrong extension method fails the test at once.
    /// </summary>
    private static T Resolve<T>(Func<IServiceCollection, IServiceCollection> register) where T : notnull =>
        register(new ServiceCollection().AddLogging()).BuildServiceProvider().GetRequiredService<T>();

    [Fact]
    public async Task ScannerReadsWhatTheDevicesLeft()
    {
        // SN2 is created without a public key, which is why the keys assertion expects SN1 alone.
        var drive = new TestDrive().AddDevice("SN1").AddDevice("SN2", withPublicKey: false);
        // The assertions below expect REID-1 to yield two assets with indices 2 and 3, where only
        // the first has a file descriptor.
        drive.AddEvent("SN1", "REID-1", false, 100, null);
        drive.ListEvent("SN1", "../../escaped");
        drive.AddEvent("SN2", "REID-2", true, 50);
        // AddEvent returns the event folder, so REID-3's files.json can be overwritten with an
        // empty JSON object after the event exists.
        File.WriteAllText(Path.Combine(drive.AddEvent("SN1", "REID-3"), "files.json"), "{}");
        drive.AddStateCapture("SN1", "7");
        // The reid is written with an underscore, but the assertion at the end expects it read
        // back as REID:9 while the status file name keeps the underscore.
        drive.AddStatusRequest("SN2", "REID_9");
        var scanner = Resolve<ITransferableEntityScanner>(s => s.AddM500FileScanner());

        // Device directories are found once and fed to every later query; the status-request query
        // also needs the drive root.
        var devices = scanner.GetDeviceDirectories(drive.Root).ToList();
        var registrations = await scanner.GetDeviceRegistrationsAsync(devices);
        var keys = await scanner.GetDvrPublicKeysAsync(devices);
        var events = await scanner.GetRecordingEventsAsync(devices);
        var captures = await scanner.GetStateCapturesAsync(devices);
        var statusRequests = await scanner.GetStatusRequestsAsync(drive.Root, devices);

        // Order() keeps the check independent of the order in which the scanner returns
        // registrations.
        Assert.Equal(new[] { "SN1", "SN2" }, registrations.Select(r => r.SerialNumber).Order());
        Assert.Equal("SN1", Assert.Single(keys).DeviceSerial);
        Assert.Equal(3, events.Count);
        var first = events.Single(e => e.Reid == "REID-1");
        // The metadata file sits under the device path in recordingEvents/REID-1, while the status
        // file checked below goes into DVR/SN1 at the drive root.
        Assert.Equal(Path.Combine(drive.DevicePath("SN1"), "recordingEvents", "REID-1", "REID-1.json.zip"), first.MetadataFile.FullPath);
        Assert.NotNull(first.MetadataTransferHash);
        Assert.Equal(new[] { 2, 3 }, first.Assets.Select(a => a.Index));
        Assert.NotNull(first.Assets[0].FileDescriptor);
        Assert.Null(first.Assets[1].FileDescriptor);
        Assert.Equal(Path.Combine(drive.Root, "DVR", "SN1", "status_REID-1.json.zip"), first.GetStatusFileFullPath());
        var capture = Assert.Single(captures);
        // Comparing tuples checks the identifier, index and status path in one assertion.
        Assert.Equal(("7", 1, Path.Combine(drive.Root, "DVR", "SN1", "status_state_capture_7.json.zip")),
            (capture.Identifier, capture.Index, capture.GetStatusFileFullPath()));
        // The nested Single calls require exactly one status-request group that holds exactly one
        // reid.
        var request = Assert.Single(Assert.Single(statusRequests).Reids);
        Assert.Equal(("REID:9", Path.Combine(drive.Root, "DVR", "SN2", "status_REID_9.json.zip")), (request.Reid, request.StatusFilePath));
    }

    [Fact]
    public void RecordingEventsOrderCriticalFirstThenOldest()
    {
        // A fixed base time keeps the expected order independent of when the test runs.
        var start = new DateTime(2026, 1, 1);
        var events = new TransferableEntityList<RecordingEvent>
        {
            new() { Reid = "new", CreationTime = start.AddHours(2) },
            new() { Reid = "critical-new", IsCritical = true, CreationTime = start.AddHours(3) },
            new() { Reid = "old", CreationTime = start },
            new() { Reid = "critical-old", IsCritical = true, CreationTime = start.AddHours(1) }
        };

        // Criticality outranks age: "old" at +0h is older than "critical-old" at +1h yet comes
        // after both critical events, and within each group the earlier CreationTime comes first
        // (+1h before +3h, +0h before +2h).
        Assert.Equal(new[] { "critical-old", "critical-new", "old", "new" }, events.OrderByPriority().Select(e => e.Reid));
    }

    /// <summary>
    /// Serves property values from the given dictionary, so asking for a property it was not built
    /// with throws KeyNotFoundException; Object is always null.
    /// </summary>
    private sealed class TestObject(Dictionary<string, string> properties) : IManagementObject, IManagementBaseObject
    {
        public string GetPropertyValueAsString(string propertyName) => properties[propertyName];
        public System.Management.ManagementBaseObject Object => null;
    }

    /// <summary>
    /// Plays both factory and searcher: Create stores the query and returns the same instance, so
    /// Get always answers the most recent query.
    /// </summary>
    private sealed class TestSearcherFactory : IManagementObjectSearcherFactory, IManagementObjectSearcher
    {
        private string _query;

        public IManagementObjectSearcher Create(string query)
        {
            _query = query;
            return this;
        }

        /// <summary>
        /// Answers by what the query contains: a Win32_DiskDrive WHERE query yields disk1, a query
        /// naming disk1 yields partition1, and anything else yields Caption E:. This chain is how
        /// the monitor test gets E: as a connected drive before any event is raised.
        /// </summary>
        public List<IManagementObject> Get() => new()
        {
            new TestObject(_query.Contains("Win32_DiskDrive WHERE") ? new() { ["DeviceID"] = "disk1" }
                : _query.Contains("disk1") ? new() { ["DeviceID"] = "partition1" }
                : new() { ["Caption"] = "E:" })
        };
    }

    /// <summary>
    /// Acts as its own event args. Start and Stop do nothing, so a Raise after monitor.Stop still
    /// fires EventArrived, and any ignoring of it has to happen inside the monitor.
    /// </summary>
    private sealed class TestWatcher : IManagementEventWatcher, IEventArrivedEventArgs
    {
        public event EventHandler<IEventArrivedEventArgs> EventArrived;
        public IManagementBaseObject EventInstance { get; private set; }
        public void Start() { }
        public void Stop() { }

        public void Raise(string driveName)
        {
            // EventInstance is set before invoking, so handlers reading the args see the new
            // DriveName.
            EventInstance = new TestObject(new() { ["DriveName"] = driveName });
            EventArrived?.Invoke(this, this);
        }
    }

    private sealed class TestCertificateDateValidation : ICertificateDateValidationService
    {
        /// <summary>
        /// Public counter that the assertion reads directly.
        /// </summary>
        public int PlugOuts;
        public void OnStart() { }
        public void OnPlugInUsb() { }
        public void OnPlugOutUsb() => PlugOuts++;
    }

    [Fact]
    public void UsbDriveMonitorDiscoversConnectsAndDisconnects()
    {
        var connectedWatcher = new TestWatcher();
        var disconnectedWatcher = new TestWatcher();
        var certificateValidation = new TestCertificateDateValidation();
        var monitor = new UsbDriveMonitor(NullLogger<UsbDriveMonitor>.Instance, certificateValidation, connectedWatcher, disconnectedWatcher, new TestSearcherFactory());
        var connected = new List<UsbDriveInfo>();
        var disconnected = new List<string>();
        monitor.DriveConnected += (_, drive) => connected.Add(drive);
        // This throwing handler is added after the collecting one, and F: still being collected
        // shows that a failing subscriber does not stop later connect events from being handled.
        monitor.DriveConnected += (_, _) => throw new InvalidOperationException("a failing handler");
        monitor.DriveDisconnected += (_, drive) => disconnected.Add(drive.DriveRoot);

        monitor.Start();
        connectedWatcher.Raise("F:");
        disconnectedWatcher.Raise("F:");
        monitor.Stop();
        // Raised after Stop; the assertion shows G: must not reach DriveConnected.
        connectedWatcher.Raise("G:");

        Assert.Equal(new[] { "E:", "F:" }, connected.Select(d => d.DriveRoot));
        Assert.Equal(new[] { "F:" }, disconnected);
        // The UsbDriveInfo handed to DriveConnected is the same object that gets flagged when F:
        // disconnects.
        Assert.True(connected[1].Disconnected);
        // Two plug-outs are expected although the disconnected watcher fired only once.
        Assert.Equal(2, certificateValidation.PlugOuts);
    }

    [Fact]
    public void DriveWithoutDataFolderIsNotValid()
    {
        var validator = Resolve<IUsbDriveStructureValidator>(s => s.AddFileSystemHandler());
        // A new empty temporary folder with no data folder, which the validator must reject while
        // a TestDrive root passes.
        var empty = Directory.CreateTempSubdirectory("usb-drive").FullName;

        Assert.True(validator.IsValid(new TestDrive().Root));
        Assert.False(validator.IsValid(empty));
    }

    [Fact]
    public async Task ChecksumIsVerifiedAgainstUpperCaseSha256()
    {
        var fileSystem = Resolve<IFileSystemHandler>(s => s.AddFileSystemHandler());
        var path = Path.GetTempFileName();
        await File.WriteAllTextAsync(path, "firmware");
        // Convert.ToHexString produces upper-case hex, the form the verifier accepts.
        var expected = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("firmware")));

        Assert.True(await fileSystem.VerifyCheckSum(path, new CheckSum { Type = "sha256", Value = expected }));
        // The same digest in lower case fails, so the comparison is case-sensitive.
        Assert.False(await fileSystem.VerifyCheckSum(path, new CheckSum { Type = "sha256", Value = expected.ToLowerInvariant() }));
        // An unrecognised checksum type passes whatever its value.
        Assert.True(await fileSystem.VerifyCheckSum(path, new CheckSum { Type = "md5", Value = "whatever" }));
    }

    [Fact]
    public async Task WritingReportsProgressUpToTheWholeFile()
    {
        var fileSystem = Resolve<IFileSystemHandler>(s => s.AddFileSystemHandler());
        var content = RandomNumberGenerator.GetBytes(300_000);
        // The "sub" folder does not exist yet, so the write has to create the missing directories.
        var path = Path.Combine(Directory.CreateTempSubdirectory("write").FullName, "sub", "file.bin");
        var reports = new List<ulong>();

        await fileSystem.WriteIntoFileAsyncWithProgressTracking(path, new MemoryStream(content), (ulong)content.Length, reports.Add);

        // Progress values are cumulative byte counts, so the last report equals the full length.
        Assert.Equal((ulong)content.Length, reports.Last());
        Assert.Equal(content, await File.ReadAllBytesAsync(path));
    }

    /// <summary>
    /// Throws IOException exactly once, on the first ReadAsync made at a non-zero position; every
    /// other read passes through to MemoryStream.
    /// </summary>
    private sealed class FailingOnceStream(byte[] content) : MemoryStream(content)
    {
        private bool _failed;

        public override ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            // The read at position 0 always succeeds, so the failure lands mid-copy after some
            // bytes were already read.
            if (Position == 0 || _failed) return base.ReadAsync(buffer, cancellationToken);
            _failed = true;
            throw new IOException("drive busy");
        }
    }

    [Fact]
    public async Task WriteRetriedAfterAnIoErrorHoldsTheWholeContent()
    {
        var fileSystem = Resolve<IFileSystemHandler>(s => s.AddFileSystemHandler());
        var content = RandomNumberGenerator.GetBytes(300_000);
        var path = Path.Combine(Directory.CreateTempSubdirectory("write").FullName, "file.bin");

        await fileSystem.WriteIntoFileAsync(path, new FailingOnceStream(content));

        // After the retry the file must hold every byte exactly once, with nothing lost or
        // duplicated.
        Assert.Equal(content, await File.ReadAllBytesAsync(path));
    }

    [Fact]
    public void Base64TransformBreaksLinesAtTheGivenLength()
    {
        var content = RandomNumberGenerator.GetBytes(300);
        using var transform = new WgToBase64Transform(64);
        using var stream = new CryptoStream(new MemoryStream(content), transform, CryptoStreamMode.Read);

        // Splitting on '\n' leaves the remainder of the output as the last element.
        var lines = new StreamReader(stream).ReadToEnd().Split('\n');

        // 300 bytes encode to 400 Base64 characters, i.e. six full 64-character lines (384) plus a
        // last line of 16, which is why the last element is excluded.
        Assert.All(lines[..^1], line => Assert.Equal(64, line.Length));
        // Joining the lines gives plain Base64 text, so the transform only adds line breaks.
        Assert.Equal(Convert.ToBase64String(content), string.Concat(lines));
        // A line length of 10 is rejected when the transform is constructed.
        Assert.Throws<ArgumentOutOfRangeException>(() => new WgToBase64Transform(10));
    }
}
