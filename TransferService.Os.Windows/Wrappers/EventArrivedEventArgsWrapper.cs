/*
 * Adapts a WMI event's NewEvent object to IEventArrivedEventArgs. The object is wrapped once at
 * construction, so EventInstance always returns the same wrapper.
 */
using System.Management;

namespace TransferService.Os.Windows.Wrappers
{
    internal class EventArrivedEventArgsWrapper : IEventArrivedEventArgs
    {
        private readonly IManagementBaseObject _eventObject;

        public EventArrivedEventArgsWrapper(ManagementBaseObject newEvent)
        {
            _eventObject = new ManagementBaseObjectWrapper(newEvent);
        }

        public IManagementBaseObject EventInstance => _eventObject;
    }
}
