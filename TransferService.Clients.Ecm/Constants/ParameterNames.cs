/*
 * String constants for request parameter names, so each name is written only once.
 */
namespace TransferService.Clients.Ecm.Constants;

internal static class ParameterNames
{
    public const string TransferHash = "TransferHash";
    public const string MetadataZip = "MetadataZip";
    public const string Data = "Data";
}
