/*
 * Hide command, certificate days left and warning threshold, updated through SetCertificateStatus
 * with each received status message.
 */
namespace UsbDriveTransferAgent.UserInterface.Interfaces
{
    using System.Windows.Input;

    using Common.Contracts;

    public interface IMainControlViewModel
    {
        ICommand HideMainControlCommand { get; }

        int CertificateDaysLeft { get; }

        int UILabelDaysToWarning { get; }

        void SetCertificateStatus(CertificateStatus certificateStatus);
    }
}
