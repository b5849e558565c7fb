/*
 * Keeps the UI view models in step with the transfer service over a local named pipe opened for
 * reading. Start launches a background loop that connects, marks the service Running, then parses
 * one JSON AppStatus per line. It copies each message's parts into the main window, main control,
 * status, event list and state capture view models. When the pipe closes or connecting times out,
 * the loop marks the service Stopped, resets the process status and retries. Stop cancels the loop
 * and waits for it to end.
 */
namespace UsbDriveTransferAgent.UserInterface.Services
{
    using System.IO.Pipes;
    using System.Text.Json;

    using Microsoft.Extensions.Logging;

    using UsbDriveTransferAgent.UserInterface.Enums;
    using UsbDriveTransferAgent.UserInterface.Interfaces;

    using Common.Constants;
    using Common.Serialization;
    using Common.Contracts;

    internal class ProcessStatusClient : IProcessStatusClient
    {
        private readonly ILogger<ProcessStatusClient> _logger;
        private readonly IStatusViewModel _statusVm;
        private readonly IEventListViewModel _eventListViewModel;
        private readonly IStateCaptureListViewModel _stateCaptureListViewModel;
        private readonly IMainWindowViewModel _mainWindowViewModel;
        private readonly IMainControlViewModel _mainControlViewModel;

        private readonly JsonSerializerOptions _serializerOptions;
        private CancellationTokenSource _cancelSource;
        private Task _pipeClientTask;
        private bool _isRunning;

        public ProcessStatusClient(ILogger<ProcessStatusClient> logger, IStatusViewModel statusVm,
            IEventListViewModel eventListVm, IStateCaptureListViewModel stateCaptureListViewModel, IMainWindowViewModel mainWindowViewModel, IMainControlViewModel mainControlViewModel)
        {
            _logger = logger;
            _statusVm = statusVm;
            _eventListViewModel = eventListVm;
            _stateCaptureListViewModel = stateCaptureListViewModel;
            _mainWindowViewModel = mainWindowViewModel;
            _serializerOptions = new UiObjectJsonSerializerOptions().CurrentSetup;
            _mainControlViewModel = mainControlViewModel;
        }

        public void Start()
        {
            if (_isRunning)
            {
                throw new InvalidOperationException("Process status pipe is already running.");
            }

            _cancelSource = new CancellationTokenSource();
            // The loop runs until its first await and then returns its task, which Stop later
            // waits on; Start itself does not wait.
            _pipeClientTask = PipeClientTask(_cancelSource.Token);
            _isRunning = true;
        }

        public void Stop()
        {
            if (!_isRunning)
            {
                throw new InvalidOperationException("Process status pipe client is already stopped.");
            }

            _cancelSource.Cancel();
            // Cancellation is seen only when a connect, read or delay finishes. This Wait can
            // therefore block until the server sends a line, closes the pipe, or a retry delay
            // ends.
            _pipeClientTask.Wait();
            _isRunning = false;
        }

        private async Task PipeClientTask(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                await using var pipeClient = new NamedPipeClientStream(".", PipeNames.ProcessStatusPipeName, PipeDirection.In);
                _logger.LogInformation("Connecting to TransferSerervice's process status pipe.");
                try
                {
                    await pipeClient.ConnectAsync(1000);
                    _logger.LogInformation("Connected to process status pipe.");

                    // Running is set as soon as the connection exists, before any status line
                    // arrives.
                    SetRunningStatus();

                    using var streamReader = new StreamReader(pipeClient);
                    string json;
                    // A null line means the server closed its end; a line read after cancellation
                    // is dropped unprocessed.
                    while ((json = await streamReader.ReadLineAsync()) != null
                        && !cancellationToken.IsCancellationRequested)
                    {
                        // A malformed message is logged and skipped without dropping the
                        // connection. A JSON null also lands in this handler, because appStatus is
                        // then null.
                        try
                        {
                            var appStatus = JsonSerializer.Deserialize<AppStatus>(json, _serializerOptions);
                            _mainWindowViewModel.ProcessType = appStatus.ProcessStatus.ProcessType;
                            _mainControlViewModel.SetCertificateStatus(appStatus.CertificateStatus);
                            _statusVm.ProcessStatus = appStatus.ProcessStatus;
                            _eventListViewModel.EventStatuses = appStatus.EventList;
                            _stateCaptureListViewModel.StateCaptureStatuses = appStatus.StateCaptureList;
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Unexpected error occurred during receiving status information.");
                        }
                    }
                }
                catch (TimeoutException)
                {
                    _logger.LogError("Unable to connect to process status pipe. Retrying in 1 second.");
                    // Together with the one-second connect timeout, a failed attempt takes about
                    // two seconds.
                    await Task.Delay(1000);
                }

                // Reached after both a closed pipe and a timeout, so the view shows Stopped
                // whenever no connection exists.
                SetStoppedStatus();
            }
        }

        private void SetRunningStatus()
        {
            _statusVm.BackgroundServiceState = TransferServiceState.Running;
            _mainWindowViewModel.TransferServiceState = TransferServiceState.Running;
        }

        private void SetStoppedStatus()
        {
            _statusVm.BackgroundServiceState = TransferServiceState.Stopped;
            _mainWindowViewModel.TransferServiceState = TransferServiceState.Stopped;
            // A new status with only Server set to Unknown replaces the last received one, so
            // stale progress is not shown.
            _statusVm.ProcessStatus = new ProcessStatus
            {
                Server = ServerState.Unknown
            };
        }
    }
}
