/*
 * One files.json entry, matched by Filename, with an optional transfer hash.
 */
namespace TransferService.EntityScanners.M500.Models;

internal class AssetFile
{
    public string Filename { get; set; } = null!;
    public string? TransferHash { get; set; }
}
