using System.Threading.Tasks;
using TransferService.Application.Models.TransferableEntities.Firmware;

namespace TransferService.Application.Interfaces.Infrastructure;

/// <summary>
/// Client of external service that interracts with the agent in pull mode: download big files etc.
/// </summary>
public interface IExternalServiceClient
{
    /// <summary>
    /// Downloads file from the storage sever.
    /// </summary>
    /// <param name="downloadFileData">Info to download the file</param>
    ///<returns></returns>
    Task DownloadFile(DownloadFileData downloadFileData);
}
