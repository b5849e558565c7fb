namespace UsbDriveTransferAgent.UserInterface.ViewModel
{
    using System;
    using System.Windows.Input;
    using Common.Contracts;
    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Input;
    using UsbDriveTransferAgent.UserInterface.Interfaces;
    using UsbDriveTransferAgent.UserInterface.Utils;
    using UsbDriveTransferAgent.UserInterface.View;

    /// <summary>
    /// The status window's own state: how many days the client certificate has left and from how
    /// many days on the warning label shows.
    /// </summary>
    public class MainControlViewModel : ObservableObject, IMainControlViewModel
    {
        private int _certificateDaysLeft = int.MaxValue;
        private int _uiLabelDaysToWarning;

        public MainControlViewModel()
        {
            HideMainControlCommand = new RelayCommand(() => ServiceResolver.Resolve<MainControl>().Hide());
        }

        public ICommand HideMainControlCommand { get; }

        public int CertificateDaysLeft
        {
            get => _certificateDaysLeft;
            private set => SetProperty(ref _certificateDaysLeft, value);
        }

        public int UILabelDaysToWarning
        {
            get => _uiLabelDaysToWarning;
            private set => SetProperty(ref _uiLabelDaysToWarning, value);
        }

        /// <summary>
        /// An unknown expiration date (no drive plugged in) leaves the warning hidden.
        /// </summary>
        public void SetCertificateStatus(CertificateStatus certificateStatus)
        {
            CertificateDaysLeft = certificateStatus?.ExpirationDate is DateTime expirationDate
                ? (int)Math.Floor((expirationDate - DateTime.Now).TotalDays)
                : int.MaxValue;
            UILabelDaysToWarning = certificateStatus?.UiLabelDaysToWarning ?? 0;
        }
    }
}
