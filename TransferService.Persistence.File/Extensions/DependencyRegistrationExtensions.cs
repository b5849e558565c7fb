/*
 * Registers the file-system services: a new FileSystemHandler on each resolution, and one shared
 * SafeFileWriter and UsbDriveStructureValidator for the container's lifetime. The validator
 * therefore keeps the single handler it received first.
 */
using Microsoft.Extensions.DependencyInjection;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Persistence.File.Interfaces;
using TransferService.Persistence.File.Validators;

namespace TransferService.Persistence.File.Extensions
{
    public static class DependencyRegistrationExtensions
    {
        public static IServiceCollection AddFileSystemHandler(this IServiceCollection services)
        {
            services.AddTransient<IFileSystemHandler, FileSystemHandler>();
            services.AddSingleton<ISafeFileWriter, SafeFileWriter>();
            services.AddSingleton<IUsbDriveStructureValidator, UsbDriveStructureValidator>();
            return services;
        }
    }
}
