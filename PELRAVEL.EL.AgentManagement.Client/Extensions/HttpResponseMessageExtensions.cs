/*
 * Reads a response's correlation id header and body text, yielding null or empty values instead of
 * failing.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace PELRAVEL.EL.AgentManagement.Client.Extensions;

internal static class HttpResponseMessageExtensions
{
    public static string? GetCorrelationId(this HttpResponseMessage responseMessage)
    {
        // When the header is absent, ids stays null and null is returned; with several values only
        // the first counts.
        responseMessage.Headers.TryGetValues("x-pelravel-correlation-id", out var ids);

        return ids?.FirstOrDefault();
    }
    
    internal static async Task<string> GetContentAsString(this HttpResponseMessage responseMessage)
    {
        // A null response or null content gives an empty string.
        return (responseMessage?.Content != null) ? await responseMessage.Content.ReadAsStringAsync() : string.Empty;
    }
}
