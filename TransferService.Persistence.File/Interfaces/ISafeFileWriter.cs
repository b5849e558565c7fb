/*
 * Writes a stream's content to a file path; SafeFileWriter implements it with retries and progress
 * callbacks.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;

namespace TransferService.Persistence.File.Interfaces
{
    internal interface ISafeFileWriter
    {
        Task WriteAsyncWithRetry(string path, Stream stream, Action<ulong> progressReporting = null);
    }
}
