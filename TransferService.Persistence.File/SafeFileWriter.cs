/*
 * Writes a stream to a file under a Polly retry policy, so the whole write, including directory
 * creation, runs again after a growing delay when IO or access errors occur. Each attempt
 * recreates the target file, rewinds content that can seek, and copies it inside
 * ProgressTracking.Run together with the caller's progress callback.
 */
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Retry;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using TransferService.Application.Tools;
using TransferService.Persistence.File.Interfaces;

namespace TransferService.Persistence.File
{
    [ExcludeFromCodeCoverage]
    internal class SafeFileWriter : ISafeFileWriter
    {
        private readonly AsyncRetryPolicy _policy;
        private readonly ILogger<SafeFileWriter> _logger;

        public SafeFileWriter(ILogger<SafeFileWriter> logger)
        {
            _logger = logger;

            // Retries on IOException, UnauthorizedAccessException, or any exception that wraps an
            // IOException. It retries up to 5 times, waiting 1, 2, 3, 4 and 5 seconds, which gives
            // at most 6 attempts and 15 seconds of waiting. After that, the last exception
            // propagates.
            _policy = Policy
               .Handle<IOException>()
               .Or<UnauthorizedAccessException>()
               .OrInner<IOException>()
               .WaitAndRetryAsync(5, retryAttempt =>
               TimeSpan.FromSeconds(retryAttempt));
        }

        public async Task WriteAsyncWithRetry(string path, Stream stream, Action<ulong> progressReporting = null)
        {
            await _policy.ExecuteAsync(async () => await WriteAsync(path, stream, progressReporting));
        }

        private async Task WriteAsync(string path, Stream contentStream, Action<ulong> progressReporting = null)
        {
            var directoryPath = Path.GetDirectoryName(path);
            if (!Directory.Exists(directoryPath))
            {
                _logger.LogInformation("Directory {directory} does not exist for file {file}. Creating it.", directoryPath, path);
                Directory.CreateDirectory(directoryPath);
            }

            _logger.LogInformation("Attempting to write into file {file}.", path);
            // FileMode.Create truncates anything left by a failed attempt. Sharing Read and Delete
            // lets other processes read or remove the file while it is being written.
            await using var stream = System.IO.File.Open(path, FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Delete);
            // A retry starts the content again from its beginning where the stream allows it.
            if (contentStream.CanSeek) contentStream.Position = 0;
            await ProgressTracking.Run(stream, async () =>
            {
                await contentStream.CopyToAsync(stream);
            }, progressReporting);
        }
    }
}
