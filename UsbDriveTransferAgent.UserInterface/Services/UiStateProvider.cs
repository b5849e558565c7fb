/*
 * Reports the UI's current state to a watchdog through a local named pipe opened for writing.
 * Start launches a loop that, about once a second, connects, writes UiState's enum name as one
 * line and disconnects. A missing watchdog just leads to another attempt. Stop cancels the loop
 * and blocks until it exits.
 */
namespace UsbDriveTransferAgent.UserInterface.Services
{
    using System.IO.Pipes;
    using System.Text.Json;

    using Common.Constants;
    using Common.Enums;
    using Common.Serialization;
    using Microsoft.Extensions.Logging;

    using UsbDriveTransferAgent.UserInterface.Interfaces;

    internal class UiStateProvider : IUiStateProvider
    {
        private readonly ILogger<UiStateProvider> _logger;
        private CancellationTokenSource _cancelSource;
        private Task _pipeClientTask;
        private bool _isRunning;

        /// <summary>
        /// Initializes a new instance of the <see cref="UiStateProvider" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        public UiStateProvider(ILogger<UiStateProvider> logger)
        {
            _logger = logger;
            // Until something assigns UiState, the watchdog receives Running.
            UiState = UiStates.Running;
        }

        /// <summary>
        /// Read afresh on each loop pass, so a new value goes out with the next connection.
        /// </summary>
        public UiStates UiState { get; set; }

        public void Start()
        {
            if (_isRunning)
            {
                throw new InvalidOperationException("UiStateProvider is already running.");
            }

            _cancelSource = new CancellationTokenSource();
            // The loop starts at once, and its task is kept so that Stop can wait for it.
            _pipeClientTask = PipeClientTask(_cancelSource.Token);
            _isRunning = true;
        }

        public void Stop()
        {
            if (!_isRunning)
            {
                throw new InvalidOperationException("UiStateProvider is already stopped.");
            }

            _cancelSource.Cancel();
            // The token is checked only between passes, so this can wait through a pending connect
            // timeout and the one-second delay.
            _pipeClientTask.Wait();
            _isRunning = false;
        }

        private async Task PipeClientTask(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // A new client is created on each pass, so each report is a separate connection to
                // the watchdog.
                await using var pipeClient = new NamedPipeClientStream(".", PipeNames.UiWatchdogPipeName, PipeDirection.Out);
                _logger.LogInformation("Connecting to TransferSerervice's ui watchdog pipe.");
                try
                {
                    await pipeClient.ConnectAsync(1000);
                    _logger.LogInformation("Connected to process status pipe.");
                    await using var streamWriter = new StreamWriter(pipeClient);
                    try
                    {
                        // The writer is disposed at the end of this try, which flushes the line
                        // before the pipe closes.
                        streamWriter.WriteLine(UiState.ToString());
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Unexpected error occurred during sending UI state to UI watchdog.");
                    }
                }
                catch (TimeoutException)
                {
                    // Logged at Debug level, so a watchdog that is not listening produces no error
                    // entries.
                    _logger.LogDebug("Unable to connect to UI watchdog pipe. Retrying in 1 second.");
                }
                catch (IOException ex)
                {
                    // The writer flushes the line on dispose; a watchdog that closed its end first
                    // fails that flush here.
                    _logger.LogError(ex, "Unexpected error occurred during sending UI state to UI watchdog.");
                }
                // Runs after success and failure alike, so reports are about one second apart, or
                // about two seconds when the connect times out.
                await Task.Delay(1000);
            }
        }
    }
}
