/*
 * Certificate expiry date plus whether the USB drive is currently plugged in.
 */
namespace UsbDriveTransferAgent.UserInterface.Interfaces
{
    using System;

    public interface ICertificateStatus
    {
        DateTime ExpirationDate { get; set; }
        bool UsbIsPluggedIn { get; set; }
    }
}
