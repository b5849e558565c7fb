namespace TransferService.Application.Models.TransferableEntities.Devices
{
    /// <summary>
    /// Represents a device registration for transfer.
    /// </summary>
    public class DeviceRegistration
    {
        /// <summary>
        /// The serial number of the device.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// A friendly name for the device.
        /// </summary>
        public string FriendlyName { get; set; }

        /// <summary>
        /// The version of the device's configuration.
        /// </summary>
        public string ConfigVersion { get; set; }

        /// <summary>
        /// The unique identifier for the device's configuration.
        /// </summary>
        public string ConfigurationId { get; set; }

        /// <summary>
        /// The firmware version running on the device.
        /// </summary>
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// The type of the device.
        /// </summary>
        public string DeviceType { get; set; }
        
        /// <summary>
        /// The unique identifier for the device.
        /// </summary>
        public Guid? DeviceId { get; set; }
    }
}
