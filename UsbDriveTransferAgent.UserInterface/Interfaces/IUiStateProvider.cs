namespace UsbDriveTransferAgent.UserInterface.Interfaces
{
    using Common.Enums;

    /// <summary>
    /// Interface to run provider of UI state for watchdog.
    /// </summary>
    internal interface IUiStateProvider
    {
        /// <summary>
        /// This value is sent as text to the watchdog on every tick.
        /// </summary>
        public UiStates UiState { get; set; }

        void Start();
        void Stop();
    }
}
