/*
 * Show-control command plus the process type and service state that ProcessStatusClient writes on
 * each update.
 */
namespace UsbDriveTransferAgent.UserInterface.Interfaces
{
    using Common.Contracts;

    using System.Windows.Input;

    using UsbDriveTransferAgent.UserInterface.Enums;

    public interface IMainWindowViewModel
    {
        ICommand ShowMainControlCommand { get; }

        ProcessType ProcessType { get; set; }

        TransferServiceState TransferServiceState { get; set; }
    }
}
