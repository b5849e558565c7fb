/*
 * Registration response carrying a device identifier.
 */
using System;

namespace TransferService.Clients.Ecm.Models.Responses;

public class RegistrationResponse
{
    public Guid DeviceId { get; set; }
}
