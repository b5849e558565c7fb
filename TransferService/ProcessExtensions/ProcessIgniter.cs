/*
 * Starts an executable through ProcessExtensions.StartProcessAsCurrentUser only when no process
 * with the given name is running, logging before the attempt.
 */
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace TransferService.ProcessExtensions
{
    public class ProcessIgniter(ILogger<ProcessIgniter> logger) : IProcessIgniter
    {
        private readonly ILogger _logger = logger;
        public void Ignite(string processName, string executablePath)
        {
            // Lookup is by process name, which excludes the ".exe" extension, and is independent
            // of executablePath.
            if (Process.GetProcessesByName(processName).Length == 0)
            {
                _logger.LogInformation("The process {processName} is not running. Attempting to start it...", processName);
                ProcessExtensions.StartProcessAsCurrentUser(executablePath);
            }
        }
    }
}
