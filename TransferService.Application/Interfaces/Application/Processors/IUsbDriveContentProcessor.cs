using System;
using System.Threading.Tasks;
using TransferService.Application.Models.Entities;

namespace TransferService.Application.Interfaces.Application.Processors;

/// <summary>
/// Callers should wait for OnUploadContentFinished to know that the whole drive's content has been
/// processed.
/// </summary>
public interface IUsbDriveContentProcessor
{
    /// <summary>
    /// Uploads content of the USB drive to ECM 
    /// </summary>
    /// <param name="usbDriveInfo"></param>
    /// <returns></returns>
    Task UploadContentAsync(UsbDriveInfo usbDriveInfo);
    
    /// <summary>
    /// The event that notify that this work is done
    /// </summary>
    event EventHandler OnUploadContentFinished;
}
