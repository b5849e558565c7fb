/*
 * Pairs a state capture's cloud identifier with its processing status, as plain data.
 */
using TransferService.Application.Enumerations;

namespace TransferService.Application.Models.TransferableEntities.StateCaptures;

public class StateCaptureAsset
{
    public Guid Id { get; set; }
    public StateCaptureStatus Status { get; set; }
}
