/*
 * Holds two flags: whether firmware packages are saved and whether Base64 encoding applies.
 */
namespace TransferService.Application.Configuration;

public class FirmwarePackageSavingConfiguration
{
    public bool IsEnabled { get; set; }
    public bool ShouldBeBase64Encoded { get; set; }
}
