namespace Common.Constants
{
    /// <summary>
    /// Collection of named pipes used within our processes
    /// </summary>
    public static class PipeNames
    {
        /// <summary>
        /// The service and the UI must use the same literal, or the pipe connection fails.
        /// </summary>
        public const string ProcessStatusPipeName = "UsbDriveTransferServiceProcessStatusPipe";
        public const string UiWatchdogPipeName = "UiWatchdogPipe";
        public const string UiInstallerPipeName = "UiInstallerPipe";
    }
}
