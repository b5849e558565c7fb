/*
 * Checksum as a type name and value, both optional strings.
 */
namespace TransferService.Clients.Ecm.Models.Responses;

public class CheckSumResponse
{
    public string? Type { get; set; }
    public string? Value { get; set; }
}
