/*
 * Tests FirmwareProcessor, FirmwareCleaningProcessor and SeamlessUpgradeTracker against the server
 * from StandInFixture. Fake objects wrap IStatusTracker, IEcmClient and IExternalServiceClient:
 * calls are recorded for CallsTo and reach the real client in Target unless a test installs a
 * handler. The constructor places firmware 2.0 (package and key) in the server data folder and
 * registers device SN-FW. Every test therefore starts with one registered device. The local
 * firmware storage folder outlives a single test, so tests delete or write cached packages
 * themselves before running.
 */
using Microsoft.Extensions.DependencyInjection;
using TransferService.Application.Configuration;
using TransferService.Application.Interfaces.Application.Trackers;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Interfaces.Presentation.Status;
using TransferService.Application.Models.Entities;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.Devices;
using TransferService.Application.Processors;
using TransferService.Application.Trackers;
using TransferService.EntityScanners.M500.Extensions;
using TransferService.Persistence.File;
using UsbDriveTransferAgent.Tests.Helpers;

namespace UsbDriveTransferAgent.Tests.Service;

[Collection(DeviceCacheCollection.Name)]
public class FirmwareTests : IClassFixture<StandInFixture>
{
    /// <summary>
    /// The package text the tests expect to find copied onto the drive.
    /// </summary>
    private const string Package = "firmware package 2.0";
    private readonly Fake<IStatusTracker> _status = Fake<IStatusTracker>.Create();
    private readonly Fake<IEcmClient> _ecm = Fake<IEcmClient>.Create();
    private readonly Fake<IExternalServiceClient> _external = Fake<IExternalServiceClient>.Create();
    private readonly ServiceProvider _services;
    private readonly TestDrive _drive = new();
    private readonly TransferableEntityList<DeviceRegistration> _devices;

    public FirmwareTests(StandInFixture standIn)
    {
        // The server's firmware folder gets 2.0.crypt, holding the package text, and 2.0.zip,
        // holding the key text.
        var firmware = Directory.CreateDirectory(Path.Combine(standIn.DataFolder, "firmware")).FullName;
        File.WriteAllText(Path.Combine(firmware, "2.0.crypt"), Package);
        File.WriteAllText(Path.Combine(firmware, "2.0.zip"), "key 2.0");
        _services = EcmServices.Create(standIn.BaseUri).AddM500FileScanner()
            .AddSingleton(_status.Object)
            .AddSingleton<ISeamlessUpgradeTracker, SeamlessUpgradeTracker>()
            .AddSingleton(new FirmwarePackageSavingConfiguration { IsEnabled = true })
            .AddSingleton<IFirmwareLocalStorage, FirmwareLocalStorage>()
            .BuildServiceProvider();
        _ecm.Target = _services.GetRequiredService<IEcmClient>();
        _external.Target = _services.GetRequiredService<IExternalServiceClient>();
        // Setting CurrentUsbDrive lets the processors see the test drive as the drive being
        // handled.
        _status.Object.CurrentUsbDrive = new UsbDriveInfo(_drive.Root);
        // Asks for the full path of a dummy file name only to learn and create the storage folder.
        Directory.CreateDirectory(Path.GetDirectoryName(LocalStorage.GetFirmwareStorageFullPath("x"))!);
        _drive.AddDevice("SN-FW");
        var scanner = _services.GetRequiredService<ITransferableEntityScanner>();
        // Result and Wait block because a constructor cannot await; the first registration is then
        // uploaded so the server knows SN-FW.
        _devices = scanner.GetDeviceRegistrationsAsync(scanner.GetDeviceDirectories(_drive.Root)).Result;
        _ecm.Target.UploadRegistrationMetadataAsync(_devices[0]).Wait();
    }

    private IFirmwareLocalStorage LocalStorage => _services.GetRequiredService<IFirmwareLocalStorage>();

    private string OnDrive(string fileName) => Path.Combine(_drive.DvrPath("SN-FW"), fileName);

    /// <summary>
    /// Builds a new processor on every call over the same services, so only local storage, the
    /// drive and the fakes' call logs carry over between runs.
    /// </summary>
    private Task Run() => new FirmwareProcessor(_services.GetRequiredService<Microsoft.Extensions.Logging.ILogger<FirmwareProcessor>>(), _ecm.Object,
        _external.Object, LocalStorage, _status.Object, _services.GetRequiredService<ISeamlessUpgradeTracker>(), TimeSpan.FromMilliseconds(1))
        .DownloadFirmwareAsync(_devices, _drive.Root);

    [Fact]
    public async Task PackageIsDownloadedOnceThenCopiedWithItsKeyBesideIt()
    {
        // Removing the cached package forces the first run to download it.
        File.Delete(LocalStorage.GetFirmwareStorageFullPath("2.0.crypt"));

        await Run();
        // Deleting the drive copy forces the second run to copy again, while the cache lets it
        // skip the download.
        File.Delete(OnDrive("M500-main-2_2.0.crypt"));
        await Run();

        // One DownloadFile call over two runs shows the second run used the cached package.
        Assert.Single(_external.CallsTo(nameof(IExternalServiceClient.DownloadFile)));
        Assert.Equal(Package, await File.ReadAllTextAsync(OnDrive("M500-main-2_2.0.crypt")));
        Assert.Equal("key 2.0", await File.ReadAllTextAsync(OnDrive("M500-main-2_2.0.zip")));
        // The last progress value assigned is 100.
        Assert.Equal(100, (int)_status.CallsTo(nameof(IStatusTracker.AssignProgressBar)).Last()[0]);
        // CompleteFirmwareDownload is called once per run.
        Assert.Equal(2, _status.CallsTo(nameof(IStatusTracker.CompleteFirmwareDownload)).Count());
    }

    [Fact]
    public async Task ChecksumMismatchIsTriedTwiceAndNothingReachesTheDrive()
    {
        File.Delete(LocalStorage.GetFirmwareStorageFullPath("2.0.crypt"));
        // Fetches the real firmware data through Target, then replaces its checksum with "BAD" so
        // verification of the downloaded package fails.
        _ecm.Handlers[nameof(IEcmClient.GetEncryptedFirmwareData)] = args =>
        {
            var data = _ecm.Target.GetEncryptedFirmwareData((Uri)args[0], (string)args[1]).Result;
            data.CheckSum.Value = "BAD";
            return Task.FromResult(data);
        };

        await Run();

        // The failing checksum leads to two download attempts and no more.
        Assert.Equal(2, _external.CallsTo(nameof(IExternalServiceClient.DownloadFile)).Count());
        // A package that never verified is not copied to the drive.
        Assert.False(File.Exists(OnDrive("M500-main-2_2.0.crypt")));
    }

    [Fact]
    public async Task CleaningRemovesOutdatedFirmwareAndKeepsCurrent()
    {
        // Seeds the drive with 1.0 and 2.0 firmware pairs plus an officerList.zip that has nothing
        // to do with firmware.
        Directory.CreateDirectory(_drive.DvrPath("SN-FW"));
        foreach (var name in new[] { "M500-main-2_1.0.crypt", "M500-main-2_1.0.zip", "M500-main-2_2.0.crypt", "M500-main-2_2.0.zip", "officerList.zip" })
        {
            await File.WriteAllTextAsync(OnDrive(name), name);
        }
        await File.WriteAllTextAsync(LocalStorage.GetFirmwareStorageFullPath("1.0.crypt"), "old");
        // The local cache gets an outdated 1.0 and the current 2.0 package.
        await File.WriteAllTextAsync(LocalStorage.GetFirmwareStorageFullPath("2.0.crypt"), Package);

        new FirmwareCleaningProcessor(_services.GetRequiredService<Microsoft.Extensions.Logging.ILogger<FirmwareCleaningProcessor>>(), _ecm.Object,
            LocalStorage, _services.GetRequiredService<IFileSystemHandler>()).RemoveUnrelatedData(_devices, _drive.Root);

        // Only the 2.0 pair and the unrelated officerList.zip stay on the drive.
        Assert.Equal(new[] { "M500-main-2_2.0.crypt", "M500-main-2_2.0.zip", "officerList.zip" },
            Directory.GetFiles(_drive.DvrPath("SN-FW")).Select(Path.GetFileName).Order());
        // Outdated firmware is removed from the local cache too, while the current package stays.
        Assert.False(File.Exists(LocalStorage.GetFirmwareStorageFullPath("1.0.crypt")));
        Assert.True(File.Exists(LocalStorage.GetFirmwareStorageFullPath("2.0.crypt")));
    }

    [Fact]
    public void ProgressGivesDownloadAndCopyAHalfEach()
    {
        var tracker = new SeamlessUpgradeTracker(_status.Object);

        tracker.StartProcessWithDownloadAndTransfer(1000);
        tracker.HandleHttpSendProgressEvent(500);
        tracker.HandleHttpSendProgressEvent(1000);
        tracker.HandleUsbTransferProgressEvent(500);
        tracker.StartProcessWithOnlyTransfer(1000);
        tracker.HandleUsbTransferProgressEvent(500);

        // With download and transfer over 1000 bytes, each half counts 50: starting gives 0, 500
        // downloaded gives 25, 1000 downloaded gives 50, and 500 transferred gives 50 + 25 = 75. A
        // transfer-only run restarts at 0, and 500 of 1000 gives 50.
        Assert.Equal(new[] { 0, 25, 50, 75, 0, 50 }, _status.CallsTo(nameof(IStatusTracker.AssignProgressBar)).Select(a => (int)a[0]));
    }
}
