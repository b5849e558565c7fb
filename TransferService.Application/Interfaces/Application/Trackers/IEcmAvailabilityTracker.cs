/*
 * Starts availability tracking under a cancellation token and exposes the current connection
 * state.
 */
using System.Threading;

namespace TransferService.Application.Interfaces.Application.Trackers;

public interface IEcmAvailabilityTracker
{
    void Start(CancellationToken cancellationToken);
    bool IsConnected { get; }
}
