/*
 * Root object of files.json; a null Files list is treated as having no files.
 */
namespace TransferService.EntityScanners.M500.Models;

internal class AssetFileList
{
    public List<AssetFile>? Files { get; set; }
}
