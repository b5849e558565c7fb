using System.Collections.Concurrent;
using Common.Contracts;
using Microsoft.Extensions.Logging;

namespace TransferService.Presentation;

/// <summary>
/// Turns byte progress reports into a rate every sampling period and raises it as an upload or
/// download speed, depending on the current process type.
/// </summary>
public class TransferSpeedCalculator : ITransferSpeedCalculator
{
    internal class TransferProgress
    {
        public long LatestBytes { get; set; }
        public DateTime Timestamp { get; set; }
    }


    public event EventHandler<decimal> UploadSpeedChanged;
    public event EventHandler<decimal> DownloadSpeedChanged;

    private const int samplingFreq = 2000; // 2 seconds between samples
    /// <summary>
    /// With a 2 second sample period, five empty cycles means about 10 seconds without reports
    /// before the speed drops to 0.
    /// </summary>
    private const int maxIdleCycle = 5; // after 5 empty progress chunks, reset the speed calculator.

    private readonly ILogger<TransferSpeedCalculator> _logger;
    private readonly ConcurrentQueue<TransferProgress> _progressQueue;
    private List<TransferProgress> _progressChunks;
    private ProcessType _processType;
    private int _idleCount;

    public TransferSpeedCalculator(ILogger<TransferSpeedCalculator> logger)
    {
        _logger = logger;
        _progressChunks = [];
        _progressQueue = new ConcurrentQueue<TransferProgress>();
    }

    public void Start(CancellationToken cancellationToken)
    {
        this.DoCalculation(cancellationToken);
    }

    public void SetProcessType(ProcessType processType)
    {
        try
        {
            _processType = processType;
            _progressQueue.Clear();
            _progressChunks.Clear();
            OnSpeedCalculated(0);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "An unexpected error occurred while switching to \"{processType}\" process type.",
                processType);
        }
    }

    public void ReportProgress(long latestBytesTransferred, DateTime timestamp)
    {
        try
        {
            _progressQueue.Enqueue(new TransferProgress
            {
                LatestBytes = latestBytesTransferred,
                Timestamp = timestamp
            });
        }
        catch (Exception e)
        {
            _logger.LogError(e, "An unexpected error occurred during reporting transfer progress for speed calculation.");
        }
    }

    private async Task DoCalculation(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            // Each pass awaits a delay, so the loop waits between samples instead of spinning.
            await TryPerformSpeedCalculation();
        }
    }

    private async Task TryPerformSpeedCalculation()
    {
        try
        {
            await PerformSpeedCalculation();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "An unexpected error occurred during transfer speed calculation.");
            await Task.Delay(samplingFreq);
        }
    }

    private async Task PerformSpeedCalculation()
    {
        if (_progressQueue.TryDequeue(out var latestProgress))
        {
            _progressChunks.Add(latestProgress);
            _idleCount = 0;

            // A rate is computed only once the queue is drained, so a burst of reports is averaged
            // as one sample.
            if (_progressQueue.Count == 0)
            {
                var minTimestamp = _progressChunks.Min(i => i.Timestamp);
                var maxTimestamp = _progressChunks.Max(i => i.Timestamp);
                var diffTimestamp = (maxTimestamp - minTimestamp).TotalSeconds;

                // A single sample or equal timestamps give zero seconds; the chunks are then kept
                // and combined with later reports.
                if (diffTimestamp > 0)
                {
                    // Sums LatestBytes across the chunks after the first, since each report is expected
                    // to carry the bytes moved since the previous one. Example: 3,000,000 bytes after
                    // the first report across 1.5 s gives 2,000,000.00 per second.
                    var bytes = _progressChunks.Skip(1).Sum(i => i?.LatestBytes ?? 0);

                    var speed = Convert.ToDecimal(Math.Round(bytes / diffTimestamp, 2));

                    OnSpeedCalculated(speed);

                    _progressChunks.Clear();
                }

                // we want to reduce the amount of UI status flashes
                await Task.Delay(samplingFreq);
            }
        }
        else
        {
            // The idle counter restarts whenever progress arrives, so only consecutive idle cycles
            // reset the speed.
            if (++_idleCount >= maxIdleCycle)
            {
                OnSpeedCalculated(0);
                _idleCount = 0;
            }

            await Task.Delay(samplingFreq);
        }
    }

    private void OnSpeedCalculated(decimal speed)
    {
        decimal uploadSpeed = default;
        decimal downloadSpeed = default;

        // The other event gets 0, so only the active direction shows a speed; for Idle or
        // a seamless upgrade both are 0.
        if (_processType == ProcessType.Upload)
        {
            uploadSpeed = speed;
        }
        else if (_processType == ProcessType.Download)
        {
            downloadSpeed = speed;
        }

        UploadSpeedChanged?.Invoke(this, uploadSpeed);
        DownloadSpeedChanged?.Invoke(this, downloadSpeed);
    }
}
