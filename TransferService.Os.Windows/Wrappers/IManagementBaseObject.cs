/*
 * Interfaces over WMI objects and event arguments: properties are read as strings, and Object
 * exposes the raw instance.
 */
using System.Management;

namespace TransferService.Os.Windows.Wrappers
{
    public interface IManagementBaseObject
    {
        string GetPropertyValueAsString(string propertyName);

        ManagementBaseObject Object { get; }
    }

    public interface IEventArrivedEventArgs
    {
        IManagementBaseObject EventInstance { get; }
    }
}
