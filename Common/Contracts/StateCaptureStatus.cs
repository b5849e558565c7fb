/*
 * Upload state of one state-capture file, identified by device serial and file name.
 */
namespace Common.Contracts
{
    public class StateCaptureStatus
    {
        public string DeviceSerial { get; set; }
        public string FileName { get; set; }
        public decimal SizeInKiloBytes { get; set; }
        public UploadStatus Status { get; set; }
    }
}
