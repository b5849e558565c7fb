/*
 * The two service states the UI reacts to: stopped or running.
 */
namespace UsbDriveTransferAgent.UserInterface.Enums
{
    public enum TransferServiceState
    {
        Stopped,
        Running
    }
}
