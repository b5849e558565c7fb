/*
 * Abstraction of a WMI event watcher that raises EventArrived with wrapped event arguments after
 * Start.
 */
using System;
using System.Management;

namespace TransferService.Os.Windows.Wrappers
{
    public interface IManagementEventWatcher
    {
        event EventHandler<IEventArrivedEventArgs>? EventArrived;

        void Start();

        void Stop();
    }
}
