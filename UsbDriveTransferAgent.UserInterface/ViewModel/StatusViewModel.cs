namespace UsbDriveTransferAgent.UserInterface.ViewModel
{
    using Common.Contracts;
    using CommunityToolkit.Mvvm.ComponentModel;
    using UsbDriveTransferAgent.UserInterface.Enums;
    using UsbDriveTransferAgent.UserInterface.Interfaces;

    public class StatusViewModel : ObservableObject, IStatusViewModel
    {
        /// <summary>
        /// Starts as an empty status so that bindings to its members have an object before the
        /// first update arrives.
        /// </summary>
        private ProcessStatus _processStatus = new();
        private TransferServiceState _backgroundServiceState;

        public ProcessStatus ProcessStatus
        {
            get => _processStatus;
            set => SetProperty(ref _processStatus, value);
        }

        public TransferServiceState BackgroundServiceState
        {
            get => _backgroundServiceState;
            set => SetProperty(ref _backgroundServiceState, value);
        }
    }
}
