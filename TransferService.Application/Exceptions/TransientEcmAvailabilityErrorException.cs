using System;

namespace TransferService.Application.Exceptions;

/// <summary>
/// The ECM could not be reached or answered that it is busy; the same work may be tried again
/// once it is back.
/// </summary>
[Serializable]
public class TransientEcmAvailabilityErrorException : Exception
{
    public TransientEcmAvailabilityErrorException(string message) : base(message) { }

    public TransientEcmAvailabilityErrorException(string message, Exception innerException) : base(message, innerException) { }
}
