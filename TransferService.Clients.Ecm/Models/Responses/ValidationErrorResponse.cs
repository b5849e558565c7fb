/*
 * Wrapper for a validation error, printing "Error: {N/A}" when none is present.
 */
namespace TransferService.Clients.Ecm.Models.Responses;

internal class ValidationErrorResponse
{
    public ValidationError? Error { get; set; }

    public override string ToString()
    {
        return "Error: {" + (Error?.ToString() ?? "N/A") + "}";
    }
}
