/*
 * Tests the Presentation StatusTracker (event list merging, history trimming, status mapping,
 * progress figures) and TransferSpeedCalculator. xUnit creates a new class instance per test, so
 * each test gets its own tracker. The application's UploadStatus is aliased to keep it apart from
 * the Common.Contracts UploadStatus that the tracker exposes.
 */
using Common.Contracts;
using Microsoft.Extensions.Logging.Abstractions;
using TransferService.Application.Configuration;
using TransferService.Application.Models.Entities;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.RecordingEvents;
using TransferService.Presentation;
using ApplicationUploadStatus = TransferService.Application.Enumerations.UploadStatus;

namespace UsbDriveTransferAgent.Tests.Service;

public class PresentationTests
{
    private readonly StatusTracker _tracker = new(new TransferSpeedCalculator(NullLogger<TransferSpeedCalculator>.Instance),
        new CertificateExpirationDateNotificationConfiguration { UiLabelDaysToWarning = 30 });

    /// <summary>
    /// Each event carries one asset of the given size in kilobytes, 1 by default.
    /// </summary>
    private static RecordingEvent Event(string reid, decimal sizeInKiloBytes = 1) => new()
    {
        Reid = reid, DeviceSerial = "SN1", Assets = new() { new RecordingEventAsset { FileDescriptor = new FileDescriptor(sizeInKiloBytes, "/a") } }
    };

    [Fact]
    public void EventListMergesNewEventsOnTopAndRelistedOnesAsPending()
    {
        _tracker.SetEventList(new[] { Event("A"), Event("B") });
        _tracker.UpdateEventList("A", ApplicationUploadStatus.Uploaded);
        _tracker.UpdateEventList("B", ApplicationUploadStatus.Error);

        // Re-listing puts the new C on top and resets A and B to Pending. The expected sizes show
        // that uploaded A takes the new 5 kB while B, which had failed, keeps its earlier 1 kB.
        _tracker.SetEventList(new[] { Event("A", 5), Event("B", 7), Event("C") });

        Assert.Equal(new[] { "C", "A", "B" }, _tracker.Events.Select(e => e.Reid));
        Assert.All(_tracker.Events, e => Assert.Equal(UploadStatus.Pending, e.Status));
        Assert.Equal((5m, 1m), (_tracker.Events[1].SizeInKiloBytes, _tracker.Events[2].SizeInKiloBytes));
    }

    [Fact]
    public void HistoryBeyondTheLimitDropsOnlyFinishedEvents()
    {
        _tracker.SetEventList(Enumerable.Range(0, 1000).Select(i => Event($"old-{i}")));
        // Marks every even-indexed event Uploaded, so 500 of the 1000 are finished.
        foreach (var e in _tracker.Events.Where((_, i) => i % 2 == 0).ToList()) _tracker.UpdateEventList(e.Reid, ApplicationUploadStatus.Uploaded);

        _tracker.SetEventList(Enumerable.Range(0, 10).Select(i => Event($"new-{i}")));

        // 1000 old plus 10 new would make 1010; 1005 are expected, so five entries go.
        Assert.Equal(1005, _tracker.Events.Count);
        // The tail still holds only Pending events, so the dropped entries came from finished
        // ones.
        Assert.All(_tracker.Events.Skip(1000), e => Assert.Equal(UploadStatus.Pending, e.Status));
    }

    [Fact]
    public void EveryApplicationStatusMapsToTheCommonStatusOfTheSameName()
    {
        _tracker.SetEventList(new[] { Event("A") });

        foreach (var status in Enum.GetValues<ApplicationUploadStatus>())
        {
            _tracker.UpdateEventList("A", status);
            // The two enums are compared by name, so every application value needs a same-named
            // common value.
            Assert.Equal(status.ToString(), _tracker.Events[0].Status.ToString());
        }
    }

    [Fact]
    public void ProgressFollowsCompletedFilesAndStatusAttempts()
    {
        // 100 to transfer, none done, across four files.
        _tracker.CurrentUsbDrive = new UsbDriveInfo("E:") { TotalTransferSize = 100, AlreadyTransferred = 0 };
        _tracker.TotalFiles = 4;
        _tracker.UpsertFileTransfer(2, 50, 512, DateTime.Now);

        _tracker.CompleteFileTransfer(2, 25);
        var afterOneFile = (_tracker.Status.ProgressPercentage, _tracker.Status.RemainingTransferSizeKb, _tracker.Status.CurrentFiles.Count);
        _tracker.SetCompletedAssets(2);
        var afterAssets = _tracker.Status.ProgressPercentage;
        _tracker.RefreshStatusDownloadProgress(3, 1);
        _tracker.RefreshStatusDownloadProgress(0, 0);

        // Completing file 2 with 25 out of 100 gives 25 percent, 75 remaining and no current file.
        Assert.Equal((25, 75m, 0), afterOneFile);
        Assert.Equal(75, afterAssets);
        // 33 matches one of three status attempts with the fraction dropped, and it still stands
        // after the (0, 0) call.
        Assert.Equal(33, _tracker.Status.ProgressPercentage);
        // The drive letter is reported without its colon.
        Assert.Equal("E", _tracker.Status.DriveLetter);
    }

    [Fact]
    public async Task SpeedIsBytesPerSecondOfTheActiveDirection()
    {
        var calculator = new TransferSpeedCalculator(NullLogger<TransferSpeedCalculator>.Instance);
        var upload = new List<decimal>();
        var download = new List<decimal>();
        calculator.UploadSpeedChanged += (_, speed) => upload.Add(speed);
        calculator.DownloadSpeedChanged += (_, speed) => download.Add(speed);
        using var cancellation = new CancellationTokenSource();
        var start = DateTime.Now;

        calculator.SetProcessType(ProcessType.Upload);
        // The expected 2,000,000 equals the byte difference between the two reports.
        calculator.ReportProgress(1_000_000, start);
        calculator.ReportProgress(3_000_000, start.AddSeconds(1.5));
        // Start runs until the token is cancelled; the 300 ms window is expected to give exactly
        // two readings in each direction.
        calculator.Start(cancellation.Token);
        await Task.Delay(300);
        cancellation.Cancel();

        Assert.Equal(new[] { 0m, 2_000_000m }, upload);
        // Download readings stay 0 because the process type is Upload.
        Assert.Equal(new[] { 0m, 0m }, download);
    }
}
