/*
 * Names of the HTTP headers attached to client requests. The tenant header is added as a default
 * header at registration, and the serial-number header is added per download request.
 */
using System.Net.Http;

namespace TransferService.Clients.Ecm.Constants
{
    internal class HeaderNames
    {
        public static string TenantIdHeader = "X-WG-Tenant-Id";
        public static string DeviceSerialNumberHeader = "X-WG-Device-Serial-Number";
        public static string DeviceIdHeader = "X-WG-Device-Id";
        public static string ReidHeader = "X-WG-Reid";
        public static string CorrelationIdHeader = "x-pelravel-correlation-id";
        public static string UserAgent = "X-WG-User-Agent";
        public static string FileIndexHeader = "FileIndex";
    }
}
