/*
 * Exception carrying only a message; AssetProcessor throws it for an asset that stays incomplete.
 */
using System;

namespace TransferService.Application.Exceptions;

[Serializable]
public class EcmClientException : Exception
{
    public EcmClientException(string message) : base(message) { }
}
