/*
 * File names the scanners look for; Status is a format string whose placeholder
 * StatusRequestScanner fills with an event id.
 */
namespace TransferService.EntityScanners.M500.Constants;

internal static class FileNames
{
    public static string ContentsJson = "contents.json";
    public static string FilesJson = "files.json";
    public static string RegistrationJson = "registration.json";
    public static string DvrPublicKeyZip = "icvPublicKey.zip";
    public static string StatusRequestJson = "status_request.json";
    public static string Status = "status_{0}.json.zip";
}
