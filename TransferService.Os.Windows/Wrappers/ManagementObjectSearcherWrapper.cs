/*
 * Runs one WMI query per Get call and copies each result into a ManagementObjectWrapper, returning
 * an in-memory list.
 */
using System.Collections.Generic;
using System.Management;

namespace TransferService.Os.Windows.Wrappers
{
    internal class ManagementObjectSearcherWrapper : IManagementObjectSearcher
    {
        private readonly ManagementObjectSearcher _searcher;

        public ManagementObjectSearcherWrapper(string queryString)
        {
            _searcher = new ManagementObjectSearcher(queryString);
        }

        public List<IManagementObject> Get()
        {
            // The using disposes the result collection when Get returns; the individual
            // ManagementObjects stay referenced by their wrappers.
            using var existingObjects = _searcher.Get();
            var wrappedObjects = new List<IManagementObject>();

            // The foreach casts each result to ManagementObject.
            foreach (ManagementObject mo in existingObjects)
            {
                wrappedObjects.Add(new ManagementObjectWrapper(mo));
            }

            // Since the list is fully built, callers can start other queries while they iterate
            // over it.
            return wrappedObjects;
        }
    }
}
