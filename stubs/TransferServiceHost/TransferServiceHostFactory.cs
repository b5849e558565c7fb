// Stand-in for the Windows service host: builds the service with the Windows-only parts replaced.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using TransferService;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Certificte;
using TransferService.Extensions;
using TransferService.Os.Windows;

namespace TransferServiceHost;

/// <summary>
/// Builds the service's host with the Windows-only parts replaced. Settings (section
/// TransferServiceHost): DrivesFolder, ClientCertificatePath, ClientCertificatePassword.
/// </summary>
public static class TransferServiceHostFactory
{
    public static IHost Create(string[] args)
    {
        var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Services.AddSerilog(new Common.Logging.LoggerFactory().GetLogger("TransferService.log"), dispose: true);
        builder.Services.AddTransferService(builder.Configuration).AddHostedService<TransferWorker>();

        var settings = builder.Configuration.GetRequiredSection("TransferServiceHost");
        var drivesFolder = Directory.CreateDirectory(settings["DrivesFolder"]!).FullName;
        builder.Services.AddSingleton<ICertificateStore>(new PfxCertificateStore(settings["ClientCertificatePath"], settings["ClientCertificatePassword"]));
        builder.Services.AddSingleton<IUsbDriveMonitor>(sp => new UsbDriveMonitor(
            sp.GetRequiredService<ILogger<UsbDriveMonitor>>(),
            sp.GetRequiredService<ICertificateDateValidationService>(),
            new DriveFolderWatcher(drivesFolder, connected: true),
            new DriveFolderWatcher(drivesFolder, connected: false),
            new DriveFolderSearcherFactory(drivesFolder)));
        return builder.Build();
    }
}
