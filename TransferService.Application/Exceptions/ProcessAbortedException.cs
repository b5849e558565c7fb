/*
 * Exception carrying only a message; thrown when removal of the drive is detected.
 */
using System;

namespace TransferService.Application.Exceptions;

[Serializable]
public class ProcessAbortedException : Exception
{
    public ProcessAbortedException(string message) : base(message) { }
}
