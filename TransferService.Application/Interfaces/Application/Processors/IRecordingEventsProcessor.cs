/*
 * Declares a single asynchronous operation that takes a transferable list of recording events to
 * upload, finishing when the returned Task does.
 */
using System.Threading.Tasks;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.RecordingEvents;

namespace TransferService.Application.Interfaces.Application.Processors;

public interface IRecordingEventsProcessor
{
    Task UploadRecordingEventsAsync(TransferableEntityList<RecordingEvent> events);
}
