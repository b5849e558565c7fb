/*
 * Runs the tray-free WPF user interface as a single instance per session, with its services hosted
 * in a generic host. The constructor sets up logging and builds the host. Startup then takes a
 * named mutex, starts the status client and UI state provider, and opens the main window. A
 * background thread waits on a named pipe for a close request. When one arrives it publishes the
 * Shutdown state and shuts the dispatcher down. OnExit stops both services before stopping and
 * disposing the host, then flushes the log.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;
using Common.Constants;
using Common.Enums;
using Common.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using UsbDriveTransferAgent.UserInterface.Interfaces;
using UsbDriveTransferAgent.UserInterface.Services;
using UsbDriveTransferAgent.UserInterface.View;
using UsbDriveTransferAgent.UserInterface.ViewModel;

namespace UsbDriveTransferAgent.UserInterface;
/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    private const  string UiAppMutexName   = "f1359632-bb51-42dc-a694-62730d7c2f6f";
    public const string LogFileName = "UsbDriveTransferAgentUi.txt";

    public App()
    {
        // The static logger is assigned before the host is built because UseSerilog() with no
        // arguments uses the static Log.Logger.
        Log.Logger = new LoggerFactory().GetLogger(LogFileName);
        _host      = CreateHostBuilder().Build();
    }


    private readonly IHost _host;


    private IHostBuilder CreateHostBuilder() => new HostBuilder()
                                                    .UseSerilog()
                                                    .ConfigureAppConfiguration((hostingContext, config) =>
                                                                                   {
                                                                                       // The file is optional, so a missing
                                                                                       // appsettings.ui.json is not an error.
                                                                                       config.AddJsonFile("appsettings.ui.json", true);
                                                                                   })
                                                    .ConfigureServices((hostingContext, services) =>
                                                                       {
                                                                           // Every registration is a singleton, so each view
                                                                           // model, service and window resolved here is one
                                                                           // shared instance for the host's lifetime.
                                                                           services.AddSingleton<IMainWindowViewModel, MainWindowViewModel>();
                                                                           services.AddSingleton<IMainControlViewModel, MainControlViewModel>();
                                                                           services.AddSingleton<IProcessStatusClient, ProcessStatusClient>();
                                                                           services.AddSingleton<IStatusViewModel, StatusViewModel>();
                                                                           services.AddSingleton<IStateCaptureListViewModel, StateCaptureListViewModel>();
                                                                           services.AddSingleton<IEventListViewModel, EventListViewModel>();
                                                                           services.AddSingleton<IUiStateProvider, UiStateProvider>();
                                                                           services.AddSingleton<MainControl>();
                                                                           services.AddSingleton<MainWindow>();
                                                                       });
    private static Mutex? mutex = null;


    /// <summary>
    /// Serves exactly one pipe connection and reads one line. Any other message ends the thread and
    /// listens no further.
    /// </summary>
    private void StartCloseMessageListenerThread()  {
        Log.Logger.Information("Starting UiInstallerPipe thread...");
        new Thread(()=>
                   {
                       using (var pipeServer = new NamedPipeServerStream(PipeNames.UiInstallerPipeName))
                       {
                           Log.Logger.Information("UiInstallerPipe Waiting for connection...");
                           // Blocks until a client connects. The thread is marked as a background
                           // thread, so this wait does not keep the process alive.
                           pipeServer.WaitForConnection();
                           using (StreamReader reader = new StreamReader(pipeServer))
                           {
                               var message = reader.ReadLine();
                               if (message == "CloseUI")
                               {
                                   Log.Logger.Information("CloseUi received. Shutting down.");
                                   _host.Services.GetRequiredService<IUiStateProvider>().UiState = UiStates.Shutdown;
                                   // Leaves a little over a second between publishing
                                   // Shutdown and shutting down.
                                   Thread.Sleep(1100);
                                   Log.Logger.Information("Shutting down UI.");
                                   // This runs on a background thread, so shutdown is queued onto
                                   // the UI dispatcher at Send, its highest priority, rather than
                                   // calling Shutdown directly.
                                   Application.Current.Dispatcher.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.Send);
                               }
                           }
                       }

                   }) { IsBackground = true }.Start();
    }

    private void OnStartup(object sender, StartupEventArgs e)
    {
        // With initiallyOwned set to true, createdNew comes back false when another instance in
        // the same session already holds this name. The Local prefix limits the name to the
        // current session.
        mutex = new Mutex(true, @$"Local\{UiAppMutexName}",out bool createdNew);
        GC.KeepAlive(mutex);
        if (!createdNew)
        {
            // A second instance exits here before any service is started or any window is created.
            this.Shutdown();
            return;
        }

        try
        {
            Log.Logger.Information("Starting Transfer Agent UI");
            // Makes the container reachable through Application.Current.Properties under this key.
            Current.Properties["IServiceProvider"] = _host.Services;
            _host.Services.GetRequiredService<IProcessStatusClient>().Start();
            _host.Services.GetRequiredService<IUiStateProvider>().Start();
            // Resolving MainWindow builds it together with its injected dependencies. The bool
            // returned by Activate is discarded.
            _= _host.Services.GetRequiredService<MainWindow>().Activate();
            StartCloseMessageListenerThread();
        }
        catch (Exception ex)
        {
            // Startup failures are logged but not rethrown, and the application is not shut down
            // here.
            Log.Fatal(ex, "Application terminated unexpectedly");
        }
    }

    /// <summary>
    /// The method is async void, so base.OnExit and the log flush run only after StopAsync
    /// completes. The host is disposed when the using block ends.
    /// </summary>
    protected override async void OnExit(ExitEventArgs e)
    {
        
        using (_host)
        {
           
            // The client and state provider are stopped before the host, while the container can
            // still resolve them.
            _host.Services.GetRequiredService<IProcessStatusClient>().Stop();
            _host.Services.GetRequiredService<IUiStateProvider>().Stop();
            await _host.StopAsync();
        }
        base.OnExit(e);
        Log.CloseAndFlush();
    }
}
