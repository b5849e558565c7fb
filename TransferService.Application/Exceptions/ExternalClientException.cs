/*
 * Exception carrying only a message; FirmwareProcessor retries a package download once on it.
 */
using System;

namespace TransferService.Application.Exceptions;

[Serializable]
public class ExternalClientException : Exception
{
    public ExternalClientException(string message) : base(message) { }
}
