/*
 * Wrapper for an API error; a null Error prints as "Error: {N/A}".
 */
namespace TransferService.Clients.Ecm.Models.Responses;

internal class ErrorResponse
{
    public Error? Error { get; set; }

    public override string ToString()
    {
        return "Error: {" + (Error?.ToString() ?? "N/A") + "}";
    }
}
