/*
 * Contract for gathering recording events across the given device directories into one
 * transferable entity list, returned as a Task.
 */
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.Devices;
using TransferService.Application.Models.TransferableEntities.RecordingEvents;

namespace TransferService.EntityScanners.M500.Interfaces;

public interface IRecordingEventScanner
{
    Task<TransferableEntityList<RecordingEvent>> FindRecordingEvents(IEnumerable<DeviceDirectory> deviceDirectories);
}
