/*
 * Searcher abstraction whose Get returns the query results as a fully built list.
 */
using System.Collections.Generic;
using System.Management;

namespace TransferService.Os.Windows.Wrappers
{
    public interface IManagementObjectSearcher
    {
        List<IManagementObject> Get();
    }
}
