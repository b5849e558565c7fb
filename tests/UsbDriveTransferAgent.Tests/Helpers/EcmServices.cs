/*
 * Builds an unbuilt service collection in which the ECM client is registered as AddEcmClient does
 * it. Settings come from an in-memory configuration pointed at a given base address. A certificate
 * store hands out a self-signed certificate made by the test. The collection is returned before
 * BuildServiceProvider, so a test can add or replace services first.
 */
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using TransferService.Certificte;
using TransferService.Clients.Ecm.Extensions;
using TransferService.Persistence.File.Extensions;

namespace UsbDriveTransferAgent.Tests.Helpers;

/// <summary>
/// The ECM client as AddEcmClient registers it, pointed at a stand-in, with a client certificate
/// the test makes in place of the Windows store.
/// </summary>
public static class EcmServices
{
    public sealed class TestCertificateStore : ICertificateStore
    {
        /// <summary>
        /// The init setter lets a test supply its own certificate, for example one made with a
        /// chosen notAfter. GetCertificateExpirationDate then reports that date.
        /// </summary>
        public X509Certificate2 Certificate { get; init; } = TestCertificates.Create("ecm-client");
        public X509Certificate2 GetClientCertificate() => Certificate;
        public DateTime? GetCertificateExpirationDate() => Certificate.NotAfter;
    }

    /// <summary>
    /// One retry attempt and 10 ms delays keep retry and status-polling paths fast in tests. The
    /// keys follow the configuration section layout that AddEcmClient binds.
    /// </summary>
    public static Dictionary<string, string> Settings(Uri baseAddress) => new()
    {
        ["EcmClientConfiguration:TenantId"] = "tenant-1",
        ["EcmClientConfiguration:BaseAddress"] = baseAddress.ToString(),
        ["EcmClientConfiguration:RetryAttempts"] = "1",
        ["EcmClientConfiguration:RetrySleepDuration"] = "00:00:00.010",
        ["EcmClientConfiguration:HttpClientLifetime"] = "00:05:00",
        ["EcmClientConfiguration:DownloadEventStatusDelay"] = "00:00:00.010",
        ["EcmClientConfiguration:DownloadEventStatusFileRetryCount"] = "2",
        ["EcmClientConfiguration:RequestTimeout"] = "00:00:30",
        ["ExternalServiceClientConfiguration:FirmwareDownloadRetrySleepDuration"] = "00:00:00.010"
    };

    public static ServiceCollection Create(Uri baseAddress)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(Settings(baseAddress)).Build();
        var services = new ServiceCollection();
        // The certificate store is registered as a singleton instance, so every resolution returns
        // the same certificate.
        services.AddLogging().AddSingleton<ICertificateStore>(new TestCertificateStore()).AddFileSystemHandler().AddEcmClient(configuration);
        return services;
    }
}
