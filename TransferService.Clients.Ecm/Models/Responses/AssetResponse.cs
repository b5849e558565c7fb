/*
 * Response model giving an asset's identifier and its current status.
 */
using System;
using TransferService.Application.Enumerations;

namespace TransferService.Clients.Ecm.Models.Responses;

public class AssetResponse
{
    public Guid Id { get; set; }
    public AssetStatus AssetStatusType { get; set; }
}
