/*
 * Holds error type key strings for hash mismatches and missing files.
 */
namespace TransferService.Application.Constants;

public static class ErrorTypeKeys
{
    public static string HashMismatch = "HASH_MISMATCH";
    public static string FileNotFound = "FILE_NOT_FOUND";
}
