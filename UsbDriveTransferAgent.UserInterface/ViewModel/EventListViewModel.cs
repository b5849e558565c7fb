namespace UsbDriveTransferAgent.UserInterface.ViewModel
{
    using System.Collections.Generic;
    using Common.Contracts;
    using CommunityToolkit.Mvvm.ComponentModel;
    using UsbDriveTransferAgent.UserInterface.Interfaces;

    public class EventListViewModel : ObservableObject, IEventListViewModel
    {
        private List<EventStatus> _eventStatuses = new();

        public List<EventStatus> EventStatuses
        {
            get => _eventStatuses;
            // Only assigning a different list notifies bindings; adding to or editing the current
            // list raises nothing.
            set => SetProperty(ref _eventStatuses, value);
        }
    }
}
