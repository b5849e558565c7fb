/*
 * Runs the whole service end to end: the server app from StandIn.Create with a temporary data
 * folder, and the host from TransferServiceHostFactory with short retry delays. A drive is plugged
 * in by moving a staged TestDrive folder into the drives folder. Tests then poll files, the
 * server's EcmState or the host's StatusTracker through WaitUntil. InitializeAsync starts only the
 * server, and each test starts the host itself so it can add settings or take the server down
 * first. DisposeAsync stops the host before the server.
 */
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Common.Contracts;
using Common.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ServerStandIn;
using TransferService.Presentation;
using TransferServiceHost;
using UsbDriveTransferAgent.Tests.Helpers;

namespace UsbDriveTransferAgent.Tests.Service;

/// <summary>
/// The service's jobs, run from the host stand-in against the ECM stand-in on a loopback port.
/// </summary>
[Collection(DeviceCacheCollection.Name)]
public class TransferServiceJobTests : IAsyncLifetime
{
    /// <summary>
    /// Used both as the WaitUntil deadline and as the pipe connect timeout.
    /// </summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
    private readonly string _workFolder = Directory.CreateTempSubdirectory("transfer-service").FullName;
    /// <summary>
    /// Chosen once per test, so a server restarted with StartEcm answers at the same BaseAddress
    /// the host was given.
    /// </summary>
    private readonly int _ecmPort = FreePort();
    private WebApplication _ecm;
    private IHost _host;

    private string DrivesFolder => Path.Combine(_workFolder, "drives");
    private string EcmDataFolder => Path.Combine(_workFolder, "ecm-data");
    private EcmState Ecm => _ecm.Services.GetRequiredService<EcmState>();
    private StatusTracker Status => _host.Services.GetRequiredService<StatusTracker>();

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(Path.Combine(EcmDataFolder, "officers"));
        Directory.CreateDirectory(Path.Combine(EcmDataFolder, "configurations"));
        Directory.CreateDirectory(Path.Combine(EcmDataFolder, "firmware"));
        // cfg-1 is the officer list the written-back drives are expected to receive.
        await File.WriteAllTextAsync(Path.Combine(EcmDataFolder, "officers", "cfg-1.zip"), "officers of cfg-1");
        await StartEcm();
    }

    public async Task DisposeAsync()
    {
        // Either part may be missing: a test can fail before starting the host, or set _ecm to
        // null after disposing it.
        if (_host != null)
        {
            await _host.StopAsync();
            _host.Dispose();
        }
        if (_ecm != null) await _ecm.DisposeAsync();
    }

    private static int FreePort()
    {
        // Port 0 lets the OS pick a free port, which is read and released before the server binds
        // it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private async Task StartEcm()
    {
        _ecm = StandIn.Create(new[] { "--urls", $"http://127.0.0.1:{_ecmPort}", "--DataFolder", EcmDataFolder });
        await _ecm.StartAsync();
    }

    private async Task StartHost(params string[] settings)
    {
        var certificatePath = Path.Combine(_workFolder, "client.pfx");
        using (var certificate = TestCertificates.Create("service-client", DateTimeOffset.UtcNow.AddDays(90)))
        {
            // Exported as PKCS#12 with the password "pw", the same one passed as
            // ClientCertificatePassword below.
            await File.WriteAllBytesAsync(certificatePath, certificate.Export(X509ContentType.Pkcs12, "pw"));
        }
        var args = new[]
        {
            $"--EcmClientConfiguration:BaseAddress=http://127.0.0.1:{_ecmPort}/",
            "--EcmClientConfiguration:RetryAttempts=1",
            "--EcmClientConfiguration:RetrySleepDuration=00:00:00.050",
            "--EcmClientConfiguration:DownloadEventStatusDelay=00:00:00.100",
            "--EcmAvailabilityTrackerConfiguration:DelayDuration=00:00:00.200",
            "--RecordingEventsUploadConfiguration:GetAssetStatusDelay=00:00:00.050",
            $"--TransferServiceHost:DrivesFolder={DrivesFolder}",
            $"--TransferServiceHost:ClientCertificatePath={certificatePath}",
            "--TransferServiceHost:ClientCertificatePassword=pw"
        };
        // Per-test settings are appended after the common ones, so a test can add keys such as
        // extra retries or firmware saving.
        _host = TransferServiceHostFactory.Create(args.Concat(settings).ToArray());
        await _host.StartAsync();
    }

    /// <summary>
    /// Builds the drive beside the drives folder and moves it in whole, as a drive appears at once.
    /// </summary>
    private TestDrive PlugIn(TestDrive drive, string name = "usb1")
    {
        var target = Path.Combine(DrivesFolder, name);
        // Staging lives under the same work folder, so the whole tree appears in the drives folder
        // in one move; the returned TestDrive points at the new location.
        Directory.Move(drive.Root, target);
        return new TestDrive(target);
    }

    /// <summary>
    /// A unique folder under staging, so several drives can be built without clashing.
    /// </summary>
    private TestDrive NewDrive() => new(Directory.CreateDirectory(Path.Combine(_workFolder, "staging", Guid.NewGuid().ToString("N"))).FullName);

    private static async Task WaitUntil(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow + Timeout;
        while (!condition())
        {
            // Fails the test once the deadline passes; otherwise it checks again every 100 ms.
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            await Task.Delay(100);
        }
    }

    [Fact]
    public async Task PluggedInDriveIsUploadedAndWrittenBack()
    {
        // Both configurations must exist on the server before the host starts, since the test
        // waits for both config.zip files to appear on the drive.
        await File.WriteAllTextAsync(Path.Combine(EcmDataFolder, "configurations", "SN1.zip"), "config of SN1");
        await File.WriteAllTextAsync(Path.Combine(EcmDataFolder, "configurations", "SN2.zip"), "config of SN2");
        await StartHost();
        var staged = NewDrive().AddDevice("SN1").AddDevice("SN2");
        staged.AddEvent("SN1", "SN1-EV1", false, 20_000, 300);
        staged.AddEvent("SN2", "SN2-EV1", true, 1000);
        staged.AddStateCapture("SN2", "4");
        staged.AddStatusRequest("SN1", "OLD-EV");

        var drive = PlugIn(staged);
        // The test waits for the two config.zip files and only then checks everything else.
        await WaitUntil(() => File.Exists(Path.Combine(drive.DvrPath("SN1"), "config.zip")) && File.Exists(Path.Combine(drive.DvrPath("SN2"), "config.zip")));

        Assert.Equal(new[] { "SN1", "SN2" }, Ecm.Devices.Keys.Order());
        Assert.Equal(new[] { "SN1", "SN2" }, Ecm.PublicKeys.Keys.Order());
        Assert.True(Ecm.RecordingEvents["SN1-EV1"].IsComplete && Ecm.RecordingEvents["SN2-EV1"].IsComplete);
        Assert.Equal(2, Ecm.RecordingEvents["SN1-EV1"].Assets.Count);
        Assert.True(Assert.Single(Ecm.StateCaptures.Values).Uploaded);
        foreach (var serial in new[] { "SN1", "SN2" })
        {
            Assert.Equal(Ecm.ElPublicKeyPem, TestDrive.ReadZip(Path.Combine(drive.DvrPath(serial), "elPublicKey.zip")));
            Assert.Equal("officers of cfg-1", await File.ReadAllTextAsync(Path.Combine(drive.DvrPath(serial), "officerList.zip")));
            Assert.Equal($"config of {serial}", await File.ReadAllTextAsync(Path.Combine(drive.DvrPath(serial), "config.zip")));
            Assert.True(File.Exists(Path.Combine(drive.DvrPath(serial), $"status_{serial}-EV1.json.zip")));
            // An uploaded event's folder is removed from the drive, while its status file is
            // written into DVR.
            Assert.False(Directory.Exists(Path.Combine(drive.DevicePath(serial), "recordingEvents", $"{serial}-EV1")));
        }
        Assert.True(File.Exists(Path.Combine(drive.DvrPath("SN2"), "status_state_capture_4.json.zip")));
        // The uploaded state capture's zip is removed and its status file written beside the
        // others.
        Assert.False(File.Exists(Path.Combine(drive.DevicePath("SN2"), "stateCaptures", "state_capture_4.zip")));
    }

    [Fact]
    public async Task StatusPipeSendsAppStatusLines()
    {
        await StartHost();
        // Connecting before the drive is plugged in means the lines for the whole transfer can be
        // read.
        await using var pipe = new NamedPipeClientStream(".", Common.Constants.PipeNames.ProcessStatusPipeName, PipeDirection.In);
        await pipe.ConnectAsync((int)Timeout.TotalMilliseconds);
        using var reader = new StreamReader(pipe);
        var staged = NewDrive().AddDevice("SN1");
        staged.AddEvent("SN1", "PIPE-EV", false, 100);
        PlugIn(staged);

        AppStatus status;
        do
        {
            // Each line is one JSON AppStatus; reading continues until the single listed event
            // reports Uploaded.
            status = JsonSerializer.Deserialize<AppStatus>((await reader.ReadLineAsync())!, new UiObjectJsonSerializerOptions().CurrentSetup);
        } while (status!.EventList?.SingleOrDefault()?.Status != UploadStatus.Uploaded);

        Assert.Equal("PIPE-EV", status.EventList.Single().Reid);
        Assert.Equal(ServerState.Connected, status.ProcessStatus.Server);
        Assert.NotNull(status.CertificateStatus);
    }

    [Fact]
    public async Task FirmwareIsSavedWhenEnabled()
    {
        await File.WriteAllTextAsync(Path.Combine(EcmDataFolder, "firmware", "5.0.crypt"), "firmware package 5.0");
        await File.WriteAllTextAsync(Path.Combine(EcmDataFolder, "firmware", "5.0.zip"), "firmware key 5.0");
        await StartHost("--FirmwarePackageSavingConfiguration:IsEnabled=true");

        var drive = PlugIn(NewDrive().AddDevice("SN1"));
        await WaitUntil(() => File.Exists(Path.Combine(drive.DvrPath("SN1"), "M500-main-2_5.0.zip")));

        Assert.Equal("firmware package 5.0", await File.ReadAllTextAsync(Path.Combine(drive.DvrPath("SN1"), "M500-main-2_5.0.crypt")));
        Assert.Equal("firmware key 5.0", await File.ReadAllTextAsync(Path.Combine(drive.DvrPath("SN1"), "M500-main-2_5.0.zip")));
    }

    [Fact]
    public async Task DriveWaitsWhileEcmIsDownAndRunsOnceItIsBack()
    {
        // The server goes away before the host starts, so the host comes up with nothing answering
        // on the port.
        await _ecm.DisposeAsync();
        _ecm = null;
        await StartHost();
        var staged = NewDrive().AddDevice("SN1");
        // Works out where the event folder will be after the move by replacing the staging root
        // with DrivesFolder/usb1.
        var eventFolder = Path.Combine(staged.AddEvent("SN1", "WAIT-EV", false, 100).Replace(staged.Root, Path.Combine(DrivesFolder, "usb1")));

        PlugIn(staged);
        // 1.5 s is well past the 200 ms availability delay, so the host has had time to report
        // Offline while leaving the event in place.
        await Task.Delay(1500);
        Assert.Equal(ServerState.Offline, Status.Status.Server);
        Assert.True(Directory.Exists(eventFolder));

        // The server restarts on the same port, and the event folder disappearing shows the
        // pending drive was then processed.
        await StartEcm();
        await WaitUntil(() => !Directory.Exists(eventFolder));
        Assert.True(Ecm.RecordingEvents["WAIT-EV"].IsComplete);
    }

    [Fact]
    public async Task DriveRemovedMidTransferAbortsTheRest()
    {
        // 50 status retries keep each event busy long enough to remove the drive mid-transfer.
        await StartHost("--EcmClientConfiguration:DownloadEventStatusFileRetryCount=50");
        var staged = NewDrive().AddDevice("SN1");
        // Each event waits for an asset that never comes, so its status is polled long enough to
        // pull the drive out meanwhile.
        foreach (var reid in new[] { "CUT-1", "CUT-2", "CUT-3" }) staged.AddEvent("SN1", reid, false, 100, -1);
        // Only a drive that arrives after the monitor started is followed to its removal; the
        // monitor starts in the background once the host has started.
        await Task.Delay(2000);

        var drive = PlugIn(staged);
        // CUT-1 reaching the server shows the transfer is under way before the drive folder is
        // deleted.
        await WaitUntil(() => Ecm.RecordingEvents.ContainsKey("CUT-1"));
        Directory.Delete(drive.Root, true);
        // The null-conditional with == true keeps polling while the event list is still null.
        await WaitUntil(() => Status.Events?.All(e => e.Status == UploadStatus.Aborted) == true);

        Assert.Equal(new[] { "CUT-1", "CUT-2", "CUT-3" }, Status.Events.Select(e => e.Reid).Order());
        // CUT-2 never reached the server, so the removal stopped the remaining events.
        Assert.False(Ecm.RecordingEvents.ContainsKey("CUT-2"));
    }
}
