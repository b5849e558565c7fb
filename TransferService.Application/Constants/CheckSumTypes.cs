/*
 * Names the checksum type strings; only SHA-256 is defined, in lowercase.
 */
namespace TransferService.Application.Constants;

public static class CheckSumTypes
{
    public const string SHA256 = "sha256";
}
