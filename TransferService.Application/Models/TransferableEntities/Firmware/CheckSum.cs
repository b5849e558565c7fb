namespace TransferService.Application.Models.TransferableEntities.Firmware;

/// <summary>
/// The model data for the checksum of a firmware package.
/// </summary>
public class CheckSum
{
    /// <summary>
    /// Type of the checksum.
    /// </summary>
    public string Type { get; set; }

    /// <summary>
    /// The checksum value.
    /// </summary>
    public string Value { get; set; }
}
