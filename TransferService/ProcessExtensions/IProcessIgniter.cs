namespace TransferService.ProcessExtensions
{
    /// <summary>
    /// Starts or restarts process if it's missing.
    /// </summary>
    public interface IProcessIgniter
    {
        /// <summary>
        /// Starts or restarts process if it's missing.
        /// </summary>
        /// <param name="processName">Name of process.</param>
        /// <param name="executablePath">Path to process.</param>
        void Ignite(string processName, string executablePath);
    }
}
