namespace UsbDriveTransferAgent.UserInterface.ViewModel
{
    using System.Windows.Input;
    using Common.Contracts;
    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Input;
    using UsbDriveTransferAgent.UserInterface.Enums;
    using UsbDriveTransferAgent.UserInterface.Interfaces;
    using UsbDriveTransferAgent.UserInterface.Utils;
    using UsbDriveTransferAgent.UserInterface.View;

    /// <summary>
    /// Drives the tray icon: its picture and tooltip follow the service state and process type,
    /// and a click shows the status window.
    /// </summary>
    public class MainWindowViewModel : ObservableObject, IMainWindowViewModel
    {
        private ProcessType _processType;
        private TransferServiceState _transferServiceState;

        public MainWindowViewModel()
        {
            ShowMainControlCommand = new RelayCommand(() =>
            {
                // The window is resolved on every click rather than at construction, so this view
                // model doesn't need it to exist yet.
                var mainControl = ServiceResolver.Resolve<MainControl>();
                mainControl.Show();
                // Activate brings the window to the front when it is already open behind others,
                // where Show alone does nothing.
                mainControl.Activate();
            });
        }

        public ICommand ShowMainControlCommand { get; }

        public ProcessType ProcessType
        {
            get => _processType;
            set => SetProperty(ref _processType, value);
        }

        public TransferServiceState TransferServiceState
        {
            get => _transferServiceState;
            set => SetProperty(ref _transferServiceState, value);
        }
    }
}
