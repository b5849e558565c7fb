/*
 * Forwards a System.Management watcher's events through IManagementEventWatcher. Each event's
 * NewEvent object is wrapped before it is re-raised from this wrapper.
 */
using System;
using System.Management;

namespace TransferService.Os.Windows.Wrappers
{
    internal class ManagementEventWatcherWrapper : IManagementEventWatcher
    {
        private readonly ManagementEventWatcher _watcher;

        public event EventHandler<IEventArrivedEventArgs>? EventArrived;

        public ManagementEventWatcherWrapper(ManagementEventWatcher watcher)
        {
            _watcher = watcher;
        }

        public void Start()
        {
            // The inner handler is attached only during Start and detached in Stop, so events are
            // forwarded only while the watcher runs.
            _watcher.EventArrived += EventHandler;
            _watcher.Start();
        }

        public void Stop()
        {
            _watcher.Stop();
            _watcher.EventArrived -= EventHandler;
        }

        protected virtual void EventHandler(object sender, EventArrivedEventArgs e)
        {
            // Runs on the thread WMI delivers the event on; with no subscriber the event is
            // dropped.
            EventArrived?.Invoke(this, new EventArrivedEventArgsWrapper(e.NewEvent));
        }
    }
}
