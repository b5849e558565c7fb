using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using TransferService;
using TransferService.Extensions;

// Runs as a Windows service under this name and logs to TransferService.log.
Host.CreateDefaultBuilder(args)
    .UseWindowsService(options => options.ServiceName = "USB Drive Transfer Agent")
    .UseSerilog(new Common.Logging.LoggerFactory().GetLogger("TransferService.log"))
    .ConfigureServices((context, services) => services
        .AddTransferService(context.Configuration)
        .AddHostedService<TransferWorker>())
    .Build()
    .Run();
