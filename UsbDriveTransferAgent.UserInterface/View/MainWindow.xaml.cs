namespace UsbDriveTransferAgent.UserInterface.View
{
    using System.Windows;
    using UsbDriveTransferAgent.UserInterface.Interfaces;

    /// <summary>
    /// Never shown: it holds the tray icon, which is created without showing the window.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow(IMainWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            TrayIcon.ForceCreate();
        }
    }
}
