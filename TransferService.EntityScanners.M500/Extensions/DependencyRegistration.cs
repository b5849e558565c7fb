/*
 * Registers the M500 scanner implementations with the dependency injection container as transient
 * services, so each resolution gets a new instance. EntityScannerApi is registered under the
 * application-level ITransferableEntityScanner, and the other six under this assembly's
 * interfaces. The same collection is returned so calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.EntityScanners.M500.Interfaces;

namespace TransferService.EntityScanners.M500.Extensions;

public static class DependencyRegistration
{
    public static IServiceCollection AddM500FileScanner(this IServiceCollection services)
    {
        services.AddTransient<ITransferableEntityScanner, EntityScannerApi>()
                .AddTransient<IDeviceRegistrationScanner, DeviceRegistrationScanner>()
                .AddTransient<IDvrPublicKeyScanner, DvrPublicKeyScanner>()
                .AddTransient<IRecordingEventScanner, RecordingEventScanner>()
                .AddTransient<IDeviceDirectoryScanner, DeviceFolderScanner>()
                .AddTransient<IStateCaptureScanner, StateCaptureScanner>()
                .AddTransient<IStatusRequestScanner, StatusRequestScanner>();
        return services;
    }
}
