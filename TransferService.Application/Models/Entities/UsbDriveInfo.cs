using System;
using TransferService.Application.Interfaces.Infrastructure;

namespace TransferService.Application.Models.Entities;

/// <summary>
/// Doubles as the event payload for drive connect and disconnect notifications. Transfer sizes
/// start null until a scan sets them.
/// </summary>
public class UsbDriveInfo : EventArgs
{
    public UsbDriveInfo(string driveRoot)
    {
        if (driveRoot == null)
        {
            throw new ArgumentNullException(nameof(driveRoot));
        }

        // The null check above runs first so null throws ArgumentNullException; this one rejects
        // empty or whitespace-only roots.
        if (string.IsNullOrWhiteSpace(driveRoot))
        {
            throw new ArgumentException(nameof(driveRoot));
        }

        DriveRoot = driveRoot;
        TotalTransferSize = null;
        AlreadyTransferred = null;
    }

    /// <summary>
    /// The monitor keeps a reference to this instance through the subscription until the drive
    /// disconnects.
    /// </summary>
    public UsbDriveInfo(string driveRoot, IUsbDriveMonitor monitor) : this(driveRoot)
    {
        // hook up event so that we know when the USB is disconnected
        monitor.DriveDisconnected += HandleDisconnected;
    }

    /// <summary>
    /// Matches on DriveRoot by exact, case-sensitive string equality, so the monitor must report
    /// the same root string it used on connect.
    /// </summary>
    private void HandleDisconnected(object sender, UsbDriveInfo e)
    {
        // see if the disconnected drive is us
        if (e.DriveRoot == DriveRoot)
        {
            // if so then raise the Disconnected flag on ourselves
            Disconnected = true;
            ((IUsbDriveMonitor)sender).DriveDisconnected -= HandleDisconnected;
        }
    }

    public bool Disconnected { get; private set; }

    public string DriveRoot { get; }

    public decimal? TotalTransferSize { get; set; }

    public decimal? AlreadyTransferred { get; set; }

    /// <summary>
    /// Nulls count as zero and the result is clamped at zero. For example, total 100 and
    /// transferred 120 gives 0, not -20.
    /// </summary>
    public decimal RemainingTransferSize
    {
        get
        {
            var toReturn = (TotalTransferSize ?? 0) - (AlreadyTransferred ?? 0);
            return toReturn < 0 ? 0 : toReturn;
        }
    }
}
