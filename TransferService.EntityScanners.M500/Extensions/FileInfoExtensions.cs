/*
 * Converts a file's byte length to decimal kilobytes, e.g. 1536 bytes gives 1.5.
 */
namespace TransferService.EntityScanners.M500.Extensions;
internal static class FileInfoExtensions
{
    public static decimal GetFileSizeInKilobytes(this FileInfo fileInfo)
    {
        return ((decimal)fileInfo.Length) / 1024m;
    }
}
