namespace Common.Contracts
{
    /// <summary>
    /// Status of the running file
    /// </summary>
    public class FileStatus
    {
        /// <summary>
        /// Progress of one file that is transferring now, listed in ProcessStatus.CurrentFiles.
        /// </summary>
        public int Number { get; set; }
        public int UploadProgressPercentage { get; set; }
    }
}
