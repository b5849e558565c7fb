/*
 * Exposes the state capture status list, which each status message read by ProcessStatusClient
 * replaces wholesale.
 */
namespace UsbDriveTransferAgent.UserInterface.Interfaces
{
    using System.Collections.Generic;

    using Common.Contracts;

    public interface IStateCaptureListViewModel
    {
        List<StateCaptureStatus> StateCaptureStatuses { get; set; }
    }
}
