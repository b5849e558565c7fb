namespace TransferService.Presentation
{
    /// <summary>
    /// Monitors UI state and restarts UI if needed.
    /// </summary>
    public interface IUiWatchdog
    {
        /// <summary>
        /// Starts monitoring and restarting UI process.
        /// </summary>
        void Start(CancellationToken cancellationToken);
    }
}
