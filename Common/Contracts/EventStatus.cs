namespace Common.Contracts
{
    /// <summary>
    /// Contract used for transferring EventStatus object to and forth between UI and service
    /// </summary>
    public class EventStatus
    {
        /// <summary>
        /// Describes one recording event and how its upload is going.
        /// </summary>
        public string DeviceSerial { get; set; }
        public string Reid { get; set; }
        public decimal SizeInKiloBytes { get; set; }
        public UploadStatus Status { get; set; }
    }
}
