/*
 * Carries a snapshot of a running transfer: drive letter, process and entity kind, entity and file
 * counters, per-file progress, sizes in KB, server state and upload speed.
 */
using System.Collections.Generic;

namespace Common.Contracts
{
    /// <summary>
    /// Contract indicates state of process
    /// </summary>
    public class ProcessStatus
    {
        public string DriveLetter { get; set; }
        public int TotalDevices { get; set; }
        public ProcessType ProcessType { get; set; }
        public EntityType EntityType { get; set; }
        public int TotalEntities { get; set; }
        public int CurrentEntity { get; set; }
        public int TotalFiles { get; set; }
        public int ProgressPercentage { get; set; }
        public List<FileStatus> CurrentFiles { get; set; }
        /// <summary>
        /// Represents total KBs to be transferred, whole bundle
        /// </summary>
        public decimal TransferSizeKb { get; set; }
        public decimal RemainingTransferSizeKb { get; set; }
        /// <summary>
        /// Zero or negative counts as unset, so by this flag a transfer with 0 KB left looks the
        /// same as one whose remaining size was never given.
        /// </summary>
        public bool IsSetRemainingTransferSize => RemainingTransferSizeKb > decimal.Zero;
        public bool IsSetTransferSize => TransferSizeKb > decimal.Zero;
        public ServerState Server { get; set; }
        public decimal UploadSpeed { get; set; }
    }
}
