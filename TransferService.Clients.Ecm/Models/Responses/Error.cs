/*
 * Error payload from the API. ToString renders every field and substitutes N/A for null or
 * whitespace values; for example, Code E1 alone gives "Code: E1; Message: N/A; Diagnostic code:
 * N/A".
 */
using System.Text;

namespace TransferService.Clients.Ecm.Models.Responses;

internal class Error
{
    public string? Code { get; set; }
    public string? Message { get; set; }
    public string? DiagnosticCode { get; set; }

    public override string ToString()
    {
        var sb = new StringBuilder();

        sb.Append("Code: " + (string.IsNullOrWhiteSpace(Code) ? "N/A" : Code));
        sb.Append("; Message: " + (string.IsNullOrWhiteSpace(Message) ? "N/A" : Message));
        sb.Append("; Diagnostic code: " + (string.IsNullOrWhiteSpace(DiagnosticCode) ? "N/A" : DiagnosticCode));

        return sb.ToString();
    }
}
