/*
 * Keeps a UI process alive unless the UI has announced a graceful shutdown. Start launches two
 * loops that run concurrently without being awaited: one accepts one inbound named-pipe client at
 * a time and reads UI state lines, the other wakes on a fixed interval and asks the process
 * igniter to start the UI. They share only _uiRestartEnabled, which the pipe loop writes after
 * each client disconnects and the polling loop reads.
 */
using Microsoft.Extensions.Logging;
using System.IO.Pipes;
using System.Reflection;
using TransferService.ProcessExtensions;
using Common.Constants;
using Common.Enums;

namespace TransferService.Presentation
{
    /// <inheritdoc/>
    public class UiWatchdog : IUiWatchdog
    {
        /// <summary>
        /// Used both as the process name given to the igniter and as the executable file name
        /// beside the entry assembly.
        /// </summary>
        private const string UiProcessName = "USB Drive Transfer Agent UI";

        private readonly ILogger<UiWatchdog> _logger;
        private readonly IProcessIgniter _processIgniter;

        private int _verificationFrequencyMillisec;
        private string _uiExecutablePath;
        /// <summary>
        /// Starts false, so no restart happens until the first pipe client has connected and
        /// disconnected.
        /// </summary>
        private bool _uiRestartEnabled;
        private string _pipeId;

        /// <summary>
        /// Ctor.
        /// </summary>
        public UiWatchdog(ILogger<UiWatchdog> logger,
            IProcessIgniter processIgniter,
            string ? pipeId = null,
            int verificationFrequencyMillisec = 5000)
        {
            _logger = logger;
            var executingDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!;
            _uiExecutablePath = Path.Combine(executingDirectory, $"{UiProcessName}.exe");
            _processIgniter = processIgniter;
            _pipeId = pipeId;
            _verificationFrequencyMillisec = verificationFrequencyMillisec;
        }

        /// <inheritdoc/>
        public void Start(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Starting UI process restarter...");

            // Both calls return their tasks at the first await and are not awaited, so Start
            // returns while both loops keep running.
            UiStateReceiverPipe(cancellationToken);
            CheckingOnUi(cancellationToken);
        }

        private async Task CheckingOnUi(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // The interval comes first, so the first ignite attempt happens one interval
                    // after Start (5000 ms by default).
                    await Task.Delay(_verificationFrequencyMillisec, cancellationToken);

                    if (_uiRestartEnabled)
                    {
                        _processIgniter.Ignite(UiProcessName, _uiExecutablePath);
                    }
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    _logger.LogInformation("UI process restarter cancellation requested.");
                }
                catch (Exception e)
                {
                    // Any other failure is logged and the loop keeps polling.
                    _logger.LogWarning(e, "Unable to start UI process.");
                }
            }

            _logger.LogInformation("UI process restarter stopped.");
        }

        private async Task UiStateReceiverPipe(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                _logger.LogDebug("Createing a new UI watchdog pipe.");
                await ConnectionCycle(cancellationToken);
            }
        }

        private async Task ConnectionCycle(CancellationToken cancellationToken)
        {
            // A null pipe id leaves just the base name.
            var pipeName = PipeNames.UiWatchdogPipeName + (_pipeId ?? string.Empty);
            var shutdown = false;
            var pipeSecurity = new PipeSecurity();
            // Grants read/write on the pipe to the well-known World SID.
            var rule = new PipeAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null), PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow);
            pipeSecurity.AddAccessRule(rule);
            // Allows a single server instance and uses zero buffer sizes; the server only reads.
            await using var serverStream = NamedPipeServerStreamConstructors.New(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.None, 0, 0, pipeSecurity, HandleInheritability.None, (PipeAccessRights)0);

            _logger.LogDebug("Waiting for UI state provider client connection...");
            await serverStream.WaitForConnectionAsync(cancellationToken);
            _logger.LogDebug("UI state provider client is connected.");

            try
            {
                using var reader = new StreamReader(serverStream);
                string? uiState;
                // Reads until the client closes its end, when ReadLine returns null; lines that
                // match neither state are ignored.
                while ((uiState = reader.ReadLine()) != null)
                {
                    _logger.LogDebug("Ui state {uiState}", uiState);
                    // The last matching line wins: Shutdown then StartPending enables restart, and
                    // the reverse order disables it.
                    if (uiState == nameof(UiStates.Shutdown))
                    {
                        shutdown = true;
                        _logger.LogInformation("UI is shutting down gracefully. UI restart will be prevented");
                    }
                    if (uiState == nameof(UiStates.StartPending))
                    {
                        shutdown = false;
                        _logger.LogInformation("Installer expects UI to start. UI restart will be allowed");
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "An exception occurred while reading from UI watchdog pipe.");
            }

            // Applied only after the client disconnects or a read fails; a client that sent no
            // matching line leaves restart enabled.
            _uiRestartEnabled = !shutdown;

            _logger.LogDebug("UI watchdog pipe connection cycle finished.");
        }
    }
}
