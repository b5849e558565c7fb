using System;
using TransferService.Application.Models.Entities;

namespace TransferService.Application.Interfaces.Infrastructure;

/// <summary>
/// Used for monitoring when a USB Drive is connected/removed
/// </summary>
public interface IUsbDriveMonitor
{
    /// <summary>
    /// Triggered when a new USB Drive is connected to the system
    /// </summary>
    event EventHandler<UsbDriveInfo> DriveConnected;

    /// <summary>
    /// Triggered when a set of USB Drives that were previously connected are removed
    /// </summary>
    event EventHandler<UsbDriveInfo> DriveDisconnected;

    /// <summary>
    /// Starts monitoring disk drive changes.
    /// </summary>
    void Start();

    /// <summary>
    /// Stops monitoring disk drive changes.
    /// </summary>
    void Stop();
}
