namespace TransferService.Presentation
{
    /// <summary>
    /// Connects to UI and updates it with latest app status.
    /// </summary>
    public interface IUiUpdaterPipe
    {
        /// <summary>
        /// Starts updating via a new pipe connection.
        /// </summary>
        void Start(CancellationToken cancellationToken);
    }
}
