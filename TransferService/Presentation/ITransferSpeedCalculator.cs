using Common.Contracts;

namespace TransferService.Presentation
{
    /// <summary>
    /// Measures transfer speed.
    /// </summary>
    public interface ITransferSpeedCalculator
    {
        /// <summary>
        /// Event fires when transfer speed is changed and requires immediate actions.
        /// </summary>
        event EventHandler<decimal> DownloadSpeedChanged;

        /// <summary>
        /// Event fires when transfer speed is changed and requires immediate actions.
        /// </summary>
        event EventHandler<decimal> UploadSpeedChanged;

        /// <summary>
        /// Should be called when transfer progress is being updated.
        /// </summary>
        /// <param name="latestBytesTransferred">How many bytes were transferred.</param>
        /// <param name="timestamp">Time when the amount of bytes was transferred.</param>
        public void ReportProgress(long latestBytesTransferred, DateTime timestamp);

        /// <summary>
        /// Sets current process.
        /// </summary>
        /// <param name="processType">Determines current process as download or upload.</param>
        public void SetProcessType(ProcessType processType);

        /// <summary>
        /// Starts calculator loop.
        /// </summary>
        void Start(CancellationToken cancellationToken);
    }
}
