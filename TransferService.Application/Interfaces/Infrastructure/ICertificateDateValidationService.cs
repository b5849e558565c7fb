/*
 * Declares hooks for service startup and for USB drive plug-in and plug-out.
 */
namespace TransferService.Application.Interfaces.Infrastructure;

public interface ICertificateDateValidationService
{
    void OnStart();
    void OnPlugInUsb();
    void OnPlugOutUsb();
}
