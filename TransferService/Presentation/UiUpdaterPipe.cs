/*
 * Streams the serialized app status to a UI client over an outbound named pipe, one JSON line
 * every 250 ms. Start launches a loop that creates a fresh pipe server, waits for a client and
 * writes until the client disconnects or cancellation is requested, then disposes the pipe and
 * repeats.
 */
using Common.Constants;
using Microsoft.Extensions.Logging;
using System.IO.Pipes;

namespace TransferService.Presentation;

public class UiUpdaterPipe : IUiUpdaterPipe
{
    private readonly ILogger<UiUpdaterPipe> _logger;
    private readonly IUiStatusProvider _statusProvider;
    private readonly int _processId;

    public UiUpdaterPipe(ILogger<UiUpdaterPipe> logger, IUiStatusProvider statusProvider, int processId = 0)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _statusProvider = statusProvider ?? throw new ArgumentNullException(nameof(statusProvider));

        _processId = processId;
    }

    public void Start(CancellationToken cancellationToken)
    {
        // The loop task is not awaited, so Start returns once the loop first awaits.
        PipeServerLoop(cancellationToken);
    }

    private async Task PipeServerLoop(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            _logger.LogInformation("Creating a new process status pipe for the UI.");
            await this.ConnectionCycle(cancellationToken);
        }
    }

    private async Task ConnectionCycle(CancellationToken cancellationToken)
    {
        // A positive process id is appended to the base pipe name, so id 1234 adds "1234"; 0 or
        // below uses the base name alone.
        var uiServicePipeName = $"{PipeNames.ProcessStatusPipeName}{(this._processId > 0 ? this._processId : "")}";
        // Allows up to 15 server instances under this name.
        var serverStream = new NamedPipeServerStream(uiServicePipeName, PipeDirection.Out, 15);
        try
        {
            _logger.LogInformation("Waiting for UI client connection...");
            await serverStream.WaitForConnectionAsync(cancellationToken);

            _logger.LogInformation("UI client connected...");
            this.Start(cancellationToken);

            try
            {
                await using var writer = new StreamWriter(serverStream)
                {
                    AutoFlush = true
                };

                while (serverStream.IsConnected && !cancellationToken.IsCancellationRequested)
                {
                    var status = _statusProvider.GetSerializedAppStatus();

                    await writer.WriteLineAsync(status);
                    // The 250 ms pause sets the update rate the UI sees.
                    await Task.Delay(250);
                }

                _logger.LogInformation("UI client disconnected from pipe.");
            }
            catch (IOException e)
            {
                // A broken pipe ends this cycle only; the outer loop then creates a new pipe.
                _logger.LogError(e, "An exception occurred in the process status pipe.");
            }

            _logger.LogInformation("Process status pipe connection cycle finished.");
        }
        finally
        {
            if (serverStream != null)
            {
                // Disposing frees the pipe instance before the next cycle creates another.
                await serverStream.DisposeAsync();
            }
        }
    }
}
