/*
 * Field-level error entry. Its ToString follows the Error format with Target in place of the
 * diagnostic code, printing N/A for any null or whitespace field.
 */
using System.Text;

namespace TransferService.Clients.Ecm.Models.Responses;

internal class ErrorDetails
{
    public string? Code { get; set; }
    public string? Message { get; set; }
    public string? Target { get; set; }

    public override string ToString()
    {
        var sb = new StringBuilder();

        sb.Append("Code: " + (string.IsNullOrWhiteSpace(Code) ? "N/A" : Code));
        sb.Append("; Message: " + (string.IsNullOrWhiteSpace(Message) ? "N/A" : Message));
        sb.Append("; Target: " + (string.IsNullOrWhiteSpace(Target) ? "N/A" : Target));

        return sb.ToString();
    }
}
