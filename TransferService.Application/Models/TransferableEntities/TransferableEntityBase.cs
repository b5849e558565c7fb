using TransferService.Application.Cache;

namespace TransferService.Application.Models.TransferableEntities;

/// <summary>
/// Represents a base class for transferable entities.
/// </summary>
public abstract class TransferableEntityBase
{
    /// <summary>
    /// Caches the computed size so it is calculated on first read only; later changes to files are
    /// not picked up.
    /// </summary>
    private decimal? _size;

    /// <summary>
    /// Gets or sets the device serial.
    /// </summary>
    public string DeviceSerial { get; set; }

    /// <summary>
    /// Gets or sets the containing folder of the entity.
    /// </summary>
    public string ContainingFolder { get; set; }

    /// <summary>
    /// Gets the entity size in kilobytes.
    /// </summary>
    public decimal SizeInKiloBytes
    {
        get
        {
            if (!_size.HasValue)
            {
                _size = CalculateEntitySize();
            }

            return _size.Value;
        }
    }

    /// <summary>
    /// Calculates the size of the entity.
    /// </summary>
    /// <returns>Size of the entity in kilobytes.</returns>
    protected abstract decimal CalculateEntitySize();

    /// <summary>
    /// Gets the device ID.
    /// </summary>
    /// <returns>Device ID guid.</returns>
    public Guid GetDeviceId()
    {
        // Unknown serials give an empty GUID rather than throwing, so the cache must be filled
        // before this is used for upload.
        if (!DeviceMetadataInMemoryCache.TryGetDeviceId(DeviceSerial, out Guid deviceId))
        {
            return Guid.Empty;
        }

        return deviceId;
    }
}
