/*
 * Fetches TService from the IServiceProvider that the application stores in
 * Application.Current.Properties under "IServiceProvider".
 */
namespace UsbDriveTransferAgent.UserInterface.Utils
{
    using System.Windows;

    public static class ServiceResolver
    {
        public static TService Resolve<TService>()
            => (TService)((IServiceProvider)Application.Current.Properties["IServiceProvider"]).GetService(typeof(TService));
    }
}
