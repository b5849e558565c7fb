using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using TransferService.Application.Configuration;
using TransferService.Application.Interfaces.Application.Processors;
using TransferService.Application.Interfaces.Application.Trackers;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Interfaces.Presentation.Status;
using TransferService.Application.Processors;
using TransferService.Application.Trackers;
using TransferService.Certificte;
using TransferService.Clients.Ecm.Configuration;
using TransferService.Clients.Ecm.Extensions;
using TransferService.EntityScanners.M500.Extensions;
using TransferService.Os.Windows;
using TransferService.Persistence.File;
using TransferService.Persistence.File.Extensions;
using TransferService.Presentation;
using TransferService.ProcessExtensions;

namespace TransferService.Extensions;

public static class DependencyRegistrationExtensions
{
    public static IServiceCollection AddTransferService(this IServiceCollection services, IConfiguration config)
    {
        // GetRequiredSection throws at startup when a section is missing, rather than registering
        // null.
        services.AddSingleton(config.GetRequiredSection(nameof(EcmAvailabilityTrackerConfiguration)).Get<EcmAvailabilityTrackerConfiguration>());
        services.AddSingleton(config.GetRequiredSection(nameof(RecordingEventsUploadConfiguration)).Get<RecordingEventsUploadConfiguration>());
        services.AddSingleton(config.GetRequiredSection(nameof(FirmwarePackageSavingConfiguration)).Get<FirmwarePackageSavingConfiguration>());
        services.AddSingleton(config.GetRequiredSection(nameof(CertificateExpirationDateNotificationConfiguration))
            .Get<CertificateExpirationDateNotificationConfiguration>());

        services.AddEcmClient(config)
            .AddM500FileScanner()
            .AddFileSystemHandler();
        services.AddSingleton<IFirmwareLocalStorage, FirmwareLocalStorage>();
        services.AddSingleton<ICertificateStore, CertificateStore>();
        services.AddSingleton<ICertificateDateValidationService, CertificateDateValidationService>();
        // Singleton, so the WMI watchers and their subscriptions exist only once.
        services.AddSingleton<IUsbDriveMonitor, UsbDriveMonitor>();

        // Processors are transient, so each resolution gets a new instance.
        services.AddTransient<IUsbDriveContentProcessor, UsbDriveContentProcessor>();
        services.AddTransient<IRegistrationProcessor, RegistrationProcessor>();
        services.AddTransient<IPublicKeyProcessor, PublicKeyProcessor>();
        services.AddTransient<IRecordingEventsProcessor, RecordingEventsProcessor>();
        services.AddTransient<IAssetProcessor, AssetProcessor>();
        services.AddTransient<IStatusRequestsProcessor, StatusRequestProcessor>();
        services.AddTransient<IStateCaptureProcessor, StateCaptureProcessor>();
        services.AddTransient<IConfigurationProcessor, ConfigurationProcessor>();
        // The retry sleep duration is passed explicitly, and the other constructor parameters come
        // from the container. Resolving throws if ExternalServiceClientConfiguration is not
        // registered.
        services.AddTransient<IFirmwareProcessor>(sp => ActivatorUtilities.CreateInstance<FirmwareProcessor>(sp,
            sp.GetRequiredService<ExternalServiceClientConfiguration>().FirmwareDownloadRetrySleepDuration));
        services.AddTransient<IFirmwareCleaningProcessor, FirmwareCleaningProcessor>();

        // Trackers are singletons, so every transient processor shares one instance of each.
        services.AddSingleton<IProgressTrackerFactory, ProgressTrackerFactory>();
        services.AddSingleton<ISeamlessUpgradeTracker, SeamlessUpgradeTracker>();
        services.AddSingleton<IEcmAvailabilityTracker, EcmAvailabilityTracker>();

        // One tracker holds the status that the processors write and the UI pipe reads.
        services.AddSingleton<StatusTracker>();
        services.AddSingleton<IStatusTracker>(sp => sp.GetRequiredService<StatusTracker>());
        // Both interfaces forward to the concrete registration, so they share one instance.
        // Registering StatusTracker under each interface separately would create two.
        services.AddSingleton<IUiStatusProvider>(sp => sp.GetRequiredService<StatusTracker>());
        services.AddSingleton<ITransferSpeedCalculator, TransferSpeedCalculator>();
        services.AddSingleton<IUiUpdaterPipe, UiUpdaterPipe>();
        services.AddSingleton<IUiWatchdog, UiWatchdog>();
        services.AddSingleton<IProcessIgniter, ProcessIgniter>();
        return services;
    }
}
