using UsbDriveTransferAgent.UserInterface.Enums;

namespace UsbDriveTransferAgent.UserInterface.Interfaces
{
    using Common.Contracts;

    /// <summary>
    /// Holds the status detail, which is reset to an Unknown server whenever the pipe is lost.
    /// </summary>
    public interface IStatusViewModel
    {
        ProcessStatus ProcessStatus { get; set; }

        TransferServiceState BackgroundServiceState { get; set; }
    }
}
