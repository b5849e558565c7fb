/*
 * Turns a WQL query string into an IManagementObjectSearcher, so UsbDriveMonitor can take a
 * substitute factory through its constructor.
 */
using TransferService.Os.Windows.Wrappers;

namespace TransferService.Os.Windows
{
    public interface IManagementObjectSearcherFactory
    {
        IManagementObjectSearcher Create(string query);
    }

    internal class ManagementObjectSearcherFactory : IManagementObjectSearcherFactory
    {
        public IManagementObjectSearcher Create(string query)
        {
            // Each call builds a new searcher for the given query.
            return new ManagementObjectSearcherWrapper(query);
        }
    }
}
