using Microsoft.Extensions.Logging;
using TransferService.Application.Configuration;
using TransferService.Application.Interfaces.Application.Trackers;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Interfaces.Presentation.Status;

namespace TransferService.Application.Trackers;

/// <summary>
/// Asks the ECM for its health every DelayDuration until cancelled, and shows the answer as the
/// server state.
/// </summary>
public class EcmAvailabilityTracker : IEcmAvailabilityTracker
{
    private readonly ILogger<EcmAvailabilityTracker> _logger;
    private readonly IEcmClient _ecmClient;
    private readonly IStatusTracker _statusTracker;
    private readonly EcmAvailabilityTrackerConfiguration _configuration;

    public EcmAvailabilityTracker(ILogger<EcmAvailabilityTracker> logger, IEcmClient ecmClient, IStatusTracker statusTracker,
        EcmAvailabilityTrackerConfiguration configuration)
    {
        _logger = logger;
        _ecmClient = ecmClient;
        _statusTracker = statusTracker;
        _configuration = configuration;
    }

    public bool IsConnected { get; private set; }

    public void Start(CancellationToken cancellationToken)
    {
        // Returns right away; the polling loop runs without being awaited.
        _ = TrackAsync(cancellationToken);
    }

    private async Task TrackAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            var isConnected = await _ecmClient.HealthCheck();
            // Logs only when the state changes. IsConnected starts false, so a first failed check
            // is not logged, while a first success is.
            if (isConnected != IsConnected)
            {
                _logger.LogWarning("ECM is {state}.", isConnected ? "available" : "unavailable");
            }

            // The status tracker is told on every poll, not only when the state changes.
            IsConnected = isConnected;
            if (isConnected)
            {
                _statusTracker.ServerConnected();
            }
            else
            {
                _statusTracker.ServerOffline();
            }

            // A cancel that arrives during HealthCheck still lets the status be set once; the
            // delay then throws at once and ends the loop.
            try
            {
                await Task.Delay(_configuration.DelayDuration, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
    }
}
