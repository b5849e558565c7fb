/*
 * Declares a single asynchronous operation that takes a transferable list of state captures to
 * upload, finishing when the returned Task does.
 */
using System.Threading.Tasks;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.StateCaptures;

namespace TransferService.Application.Interfaces.Application.Processors;

public interface IStateCaptureProcessor
{
    Task UploadStateCapturesAsync(TransferableEntityList<StateCapture> stateCaptures);
}
