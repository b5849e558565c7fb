/*
 * Holds a single settable delay duration for ECM availability tracking.
 */
using System;

namespace TransferService.Application.Configuration;

public class EcmAvailabilityTrackerConfiguration
{
    public TimeSpan DelayDuration { get; set; }
}
