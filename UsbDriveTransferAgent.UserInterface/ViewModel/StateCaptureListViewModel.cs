namespace UsbDriveTransferAgent.UserInterface.ViewModel
{
    using System.Collections.Generic;
    using Common.Contracts;
    using CommunityToolkit.Mvvm.ComponentModel;
    using UsbDriveTransferAgent.UserInterface.Interfaces;

    public class StateCaptureListViewModel : ObservableObject, IStateCaptureListViewModel
    {
        private List<StateCaptureStatus> _stateCaptureStatuses = new();

        public List<StateCaptureStatus> StateCaptureStatuses
        {
            get => _stateCaptureStatuses;
            // As with the event list, bindings refresh only when a new list is assigned, not when
            // its items change.
            set => SetProperty(ref _stateCaptureStatuses, value);
        }
    }
}
