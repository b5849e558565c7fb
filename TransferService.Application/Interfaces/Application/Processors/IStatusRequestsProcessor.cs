/*
 * Declares one asynchronous operation that fulfils a plain list of status requests.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TransferService.Application.Models;

namespace TransferService.Application.Interfaces.Application.Processors;

public interface IStatusRequestsProcessor
{
    Task FulfillStatusRequestsAsync(List<StatusRequest> statusRequests);
}
