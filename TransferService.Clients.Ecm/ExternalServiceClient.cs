/*
 * Downloads a firmware package over HTTP to a local file, then checks its checksum through the
 * file system handler. DownloadFile validates the input and confirms the target root directory
 * exists before sending. The response body is streamed to disk, with progress forwarded to the
 * upgrade tracker. Success returns silently; every other outcome ends in an exception.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using TransferService.Application.Exceptions;
using TransferService.Application.Interfaces.Application.Trackers;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Models.TransferableEntities.Firmware;
using TransferService.Clients.Ecm.Configuration;
using Microsoft.Extensions.Logging;
using TransferService.Clients.Ecm.Constants;

namespace TransferService.Clients.Ecm;

public class ExternalServiceClient : IExternalServiceClient
{
    private readonly ILogger<ExternalServiceClient> _logger;
    private readonly HttpClient _httpClient;
    private readonly EcmClientConfiguration _ecmClientConfiguration;
    private readonly IFileSystemHandler _fileSystemHandler;
    private readonly ISeamlessUpgradeTracker _seamlessUpgradeTracker;


    public ExternalServiceClient(
        HttpClient httpClient,
        ILogger<ExternalServiceClient> logger,
        EcmClientConfiguration ecmClientConfiguration,
        IFileSystemHandler fileSystemHandler,
        ISeamlessUpgradeTracker seamlessUpgradeTracker)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _ecmClientConfiguration = ecmClientConfiguration ?? throw new ArgumentNullException(nameof(ecmClientConfiguration));
        _fileSystemHandler = fileSystemHandler ?? throw new ArgumentNullException(nameof(fileSystemHandler));
        _seamlessUpgradeTracker = seamlessUpgradeTracker;
    }

    public async Task DownloadFile(DownloadFileData downloadFileData)
    {
        var relativeOrAbsoluteUri = downloadFileData.DownloadUri;
        // The external client has no BaseAddress, so a relative URI must be resolved here before
        // the request is built.
        if (!downloadFileData.DownloadUri.IsAbsoluteUri)
        {
            relativeOrAbsoluteUri = MakeRelativeUriAnAbsoluteOne(relativeOrAbsoluteUri);
        }

        if (string.IsNullOrEmpty(downloadFileData.DeviceSerialNumber))
        {
            throw new ArgumentException($"{nameof(DownloadFileData.DeviceSerialNumber)} must not be null or empty.");
        }

        if (string.IsNullOrWhiteSpace(downloadFileData.FullPathToSave))
        {
            throw new ArgumentException($"{nameof(DownloadFileData.FullPathToSave)} must not be null or empty.");
        }

        _logger.LogInformation("Attempting to download firmware package");
        
        // A missing root directory is treated as an unplugged USB stick. This check throws before
        // the try block, so its exception is not wrapped as a transient error.
        if (!IsUsbStickPluggedIn(downloadFileData))
        {
            throw new ExternalClientException($"Unplugged usb stick: {downloadFileData}");
        }

        using var request = new HttpRequestMessage(HttpMethod.Get, relativeOrAbsoluteUri);

        try
        {
            request.Headers.Add(HeaderNames.DeviceSerialNumberHeader, downloadFileData.DeviceSerialNumber);
            // ResponseHeadersRead returns as soon as the headers arrive, letting the body stream
            // to disk instead of being buffered in memory.
            using var result = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);

            if (result.StatusCode == HttpStatusCode.OK)
            {
                await SaveResponseStreamAsync(result, downloadFileData.FullPathToSave, downloadFileData.FileSize);
                // A checksum mismatch is only logged. Control then leaves the try and reaches the
                // ExternalClientException below, as does any status other than 200.
                if (!await _fileSystemHandler.VerifyCheckSum(downloadFileData.FullPathToSave, downloadFileData.ExpectedCheckSum))
                {
                    _logger.LogInformation("Firmware package {fileName} check sum does not match the expected one.", downloadFileData.FullPathToSave);
                }
                else 
                {
                    _logger.LogInformation("Firmware package {fileName} successfully downloaded.", downloadFileData.FullPathToSave);
                    return;
                }
            }
        }
        catch (Exception exc)
        {
            // Any exception from sending, saving or verifying is rewrapped here with the target
            // path, keeping the original as the inner exception.
            throw new TransientEcmAvailabilityErrorException("Downloading a firmware package failed. File path: " + downloadFileData.FullPathToSave, exc);
        }
        throw new ExternalClientException($"Unable to download a package from {relativeOrAbsoluteUri}.");
    }

    private Uri MakeRelativeUriAnAbsoluteOne(Uri relativeUri)
    {
        return new Uri(new Uri(_ecmClientConfiguration.BaseAddress), relativeUri);
    }

    private bool IsUsbStickPluggedIn(DownloadFileData downloadFileData)
    {
        return _fileSystemHandler.DirectoryExists(downloadFileData.RootPath);
    }

    private async Task SaveResponseStreamAsync(HttpResponseMessage result, string fullPathToSave, ulong expectedSize)
    {
        try
        {
            await using var stream = await result.Content.ReadAsStreamAsync();
            // Each progress value reported by the file system handler is forwarded to the seamless
            // upgrade tracker.
            await _fileSystemHandler.WriteIntoFileAsyncWithProgressTracking(fullPathToSave, stream, expectedSize, (progress) => _seamlessUpgradeTracker.HandleHttpSendProgressEvent(progress));
        }
        catch (Exception ex)
        {
            // Logged and rethrown unchanged; DownloadFile then wraps it as a transient
            // availability error.
            _logger.LogWarning(ex, "Exception thrown during firmware package saving process");
            throw;
        }
    }
}
