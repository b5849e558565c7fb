/*
 * Holds client settings bound from configuration through private setters, and offers a factory
 * that sets only the event-status download retry count.
 */
using System;

namespace TransferService.Clients.Ecm.Configuration;

public class EcmClientConfiguration
{
    public string TenantId { get; private set; }
    public virtual string BaseAddress { get; private set; }
    public int RetryAttempts { get; private set; }
    public TimeSpan RetrySleepDuration { get; private set; }
    public TimeSpan HttpClientLifetime { get; private set; }
    public TimeSpan DownloadEventStatusDelay { get; private set; }
    public virtual int DownloadEventStatusFileRetryCount { get; private set; }
    public bool ValidateServerCertificate { get; private set; }
    public TimeSpan RequestTimeout { get; private set; }

    /// <summary>
    /// Every other property keeps its default here (null strings, zero TimeSpans, zero counts), so
    /// the instance is usable only for that retry count.
    /// </summary>
    public static EcmClientConfiguration FromEventStatusDownloadRetry(int retryCount)
        => new EcmClientConfiguration()
        {
            DownloadEventStatusFileRetryCount = retryCount
        };
}
