/*
 * Carries the sleep duration between firmware download retries, bound from configuration.
 */
using System;

namespace TransferService.Clients.Ecm.Configuration
{
    public class ExternalServiceClientConfiguration
    {
        public TimeSpan FirmwareDownloadRetrySleepDuration { get; set; }
    }
}
