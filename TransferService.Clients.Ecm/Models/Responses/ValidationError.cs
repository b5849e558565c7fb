/*
 * Validation error that appends its field details to the base error text.
 */
using System.Collections.Generic;
using System.Text;

namespace TransferService.Clients.Ecm.Models.Responses;

internal class ValidationError : Error
{
    public List<ErrorDetails>? Details { get; set; }

    public override string ToString()
    {
        var sb = new StringBuilder();

        sb.Append(base.ToString());

        sb.Append("; Details: [");
        // Details print back to back in braces with no separator, e.g. "[{Code: a; ...}{Code: b;
        // ...}]". A null or empty list prints "[N/A]".
        if (Details is { Count: > 0 })
        {
            foreach (var detail in Details)
            {
                sb.Append($"{{{detail.ToString()}}}");
            }
        }
        else
        {
            sb.Append("N/A");
        }
        
        sb.Append("]");

        return sb.ToString();
    }
}
