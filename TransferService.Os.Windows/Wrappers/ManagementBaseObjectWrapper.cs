/*
 * Wraps a ManagementBaseObject, such as an event instance, exposing string property reads and the
 * raw object.
 */
using System.Management;

namespace TransferService.Os.Windows.Wrappers
{
    internal class ManagementBaseObjectWrapper : IManagementBaseObject
    {
        private readonly ManagementBaseObject _managementObject;
        public ManagementBaseObjectWrapper(ManagementBaseObject managementObject)
        {
            _managementObject = managementObject;
        }

        public ManagementBaseObject Object => _managementObject;

        public string GetPropertyValueAsString(string propertyName)
        {
            // A null property value comes back as null, a non-string value throws
            // InvalidCastException, and an unknown property name throws from GetPropertyValue.
            return (string)_managementObject.GetPropertyValue(propertyName);
        }
    }
}
