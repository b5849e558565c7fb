// Stand-in for the Windows host of the transfer service on this machine: it runs the service's own
// registration (AddTransferService, appsettings.json, TransferWorker) and replaces only what
// Windows provides: the LocalMachine certificate store, by a PFX file named in settings, and WMI's
// USB events, by the folders under a directory named in settings (each folder is a drive).
using Microsoft.Extensions.Hosting;

TransferServiceHost.TransferServiceHostFactory.Create(args).Run();
