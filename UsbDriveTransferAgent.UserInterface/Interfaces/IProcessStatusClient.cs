/*
 * Start and Stop pair for a background status client; the shown implementation rejects repeated
 * calls.
 */
namespace UsbDriveTransferAgent.UserInterface.Interfaces
{
    internal interface IProcessStatusClient
    {
        void Start();
        void Stop();
    }
}
