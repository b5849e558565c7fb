/*
 * Serializable exception that takes only a message and passes it straight to Exception.
 */
using System;

namespace TransferService.Application.Exceptions;

[Serializable]
public class NoAssetException : Exception
{
    public NoAssetException(string message) : base(message) { }
}
