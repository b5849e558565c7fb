/*
 * Wraps a single WMI query result. It implements both object interfaces, so it can serve as a
 * search result and as a base object.
 */
using System.Management;

namespace TransferService.Os.Windows.Wrappers
{
    internal class ManagementObjectWrapper : IManagementObject, IManagementBaseObject
    {
        private readonly ManagementObject _mo;

        public ManagementBaseObject Object => _mo;

        public ManagementObjectWrapper(ManagementObject mo)
        {
            _mo = mo;
        }

        public string GetPropertyValueAsString(string propertyName)
        {
            // Same cast rules as ManagementBaseObjectWrapper: a null value stays null, and a
            // non-string value throws.
            return (string)_mo.GetPropertyValue(propertyName);
        }
    }
}
