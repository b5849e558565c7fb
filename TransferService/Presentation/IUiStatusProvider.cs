namespace TransferService.Presentation
{
    /// <summary>
    /// Collects application state for UI requests.
    /// </summary>
    public interface IUiStatusProvider
    {
        /// <summary>
        /// Starts transfer speed measurement loop.
        /// </summary>
        void StartTransferSpeedLoop(CancellationToken cancellationToken);

        /// <summary>
        /// Gets serialized application status.
        /// </summary>
        /// <returns></returns>
        string GetSerializedAppStatus();
    }
}
