/*
 * Exposes the event status list that each received status message replaces.
 */
namespace UsbDriveTransferAgent.UserInterface.Interfaces
{
    using System.Collections.Generic;

    using Common.Contracts;

    public interface IEventListViewModel
    {
        List<EventStatus> EventStatuses { get; set; }
    }
}
