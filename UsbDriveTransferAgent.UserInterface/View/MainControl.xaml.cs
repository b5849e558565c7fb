namespace UsbDriveTransferAgent.UserInterface.View
{
    using System.ComponentModel;
    using System.Windows;
    using UsbDriveTransferAgent.UserInterface.Interfaces;

    /// <summary>
    /// The status window: process status, event and state-capture lists, certificate warning.
    /// </summary>
    public partial class MainControl : Window
    {
        public MainControl(IMainControlViewModel mainControlViewModel, IStatusViewModel statusViewModel,
            IEventListViewModel eventListViewModel, IStateCaptureListViewModel stateCaptureListViewModel)
        {
            InitializeComponent();
            DataContext = mainControlViewModel;
            StatusPanel.DataContext = statusViewModel;
            EventList.DataContext = eventListViewModel;
            StateCaptureList.DataContext = stateCaptureListViewModel;
        }

        /// <summary>
        /// The window is one for the whole run, so closing it only hides it.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
