/*
 * Wraps the ECM HTTP API: it uploads recording-event metadata and encrypted assets, DVR public
 * keys, device registrations and state-capture files, and downloads status files, officer lists,
 * configurations, keys and firmware data into paths on disk. Every call except HealthCheck goes
 * through SendRequestAsync, which turns non-2xx replies and network failures into
 * EcmClientException, TransientEcmAvailabilityErrorException or a plain Exception, so callers only
 * get 2xx replies back, or a 404 where they allow it. JSON replies are read by
 * DeserializeResponseAsync with one shared serializer setup, and file bodies are streamed to disk
 * by SaveResponseStreamAsync through the injected file system handler. Uploads send multipart
 * forms whose file stream is passed to ProgressTracking.Run, which reports progress to the
 * caller's tracker. The two status downloads poll with a bounded number of retries and a final
 * forced attempt.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using TransferService.Application.Enumerations;
using TransferService.Application.Exceptions;
using TransferService.Application.Interfaces.Application.Trackers;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.Devices;
using TransferService.Application.Models.TransferableEntities.Firmware;
using TransferService.Application.Models.TransferableEntities.PublicKeys;
using TransferService.Application.Models.TransferableEntities.RecordingEvents;
using TransferService.Application.Models.TransferableEntities.StateCaptures;
using TransferService.Application.Tools;
using TransferService.Clients.Ecm.Configuration;
using TransferService.Clients.Ecm.Constants;
using TransferService.Clients.Ecm.Models;
using TransferService.Clients.Ecm.Models.Requests;
using TransferService.Clients.Ecm.Models.Responses;
using TransferService.Clients.Ecm.Serialization;

namespace TransferService.Clients.Ecm;

/// <summary>
/// ECM HTTP API client.
/// </summary>
public class EcmClient : IEcmClient
{
    /// <summary>
    /// These endpoints are relative paths, so they resolve against the injected HttpClient's
    /// BaseAddress, and the client needs one set before any of them can be sent.
    /// </summary>
    private const string RecordingEventsBaseEndpoint = "api/ecm/recording-events";
    private const string StateCapturesBaseEndpoint = "api/ecm/state-captures";
    private const string DevicesBaseEndpoint = "api/ecm/devices";

    private readonly ILogger<EcmClient> _logger;
    /// <summary>
    /// Injected and never disposed by this class, so its lifetime belongs to whoever created it.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly EcmClientConfiguration _ecmClientConfiguration;
    /// <summary>
    /// Its CurrentSetup is used both to serialize request bodies and to read every JSON reply, so
    /// request and response formats share one configuration.
    /// </summary>
    private readonly EcmApiJsonSerialzerOptions _serializerOptions;
    /// <summary>
    /// All existence checks, reads and writes of local files go through this handler rather than
    /// the file system directly.
    /// </summary>
    private readonly IFileSystemHandler _fileSystemHandler;

    /// <summary>
    /// Every dependency except the serializer options is required, and a null one throws
    /// ArgumentNullException at construction instead of failing on first use.
    /// </summary>
    public EcmClient(HttpClient httpClient, ILogger<EcmClient> logger, EcmClientConfiguration ecmClientConfiguration, IFileSystemHandler fileSystemHandler, EcmApiJsonSerialzerOptions? serializerOptions = null)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _ecmClientConfiguration = ecmClientConfiguration ?? throw new ArgumentNullException(nameof(ecmClientConfiguration));
        // When no options are passed, a default-constructed instance is used.
        _serializerOptions = serializerOptions ?? new EcmApiJsonSerialzerOptions();
        _fileSystemHandler = fileSystemHandler ?? throw new ArgumentNullException(nameof(fileSystemHandler));
    }

    /// <summary>
    /// Uploads the recording event's metadata zip as a multipart form and returns the status the
    /// service reports. A 204 reply counts as Incomplete (its assets are still to come), and its body is never read.
    /// </summary>
    public async Task<RecordingEventStatus> UploadRecordingEventMetadataAsync(string serialNumber, string reid, FileDescriptor fileDescriptor, IFileProgressTracker progressTracker, string transferHash, Guid deviceId)
    {
        if (fileDescriptor == null)
        {
            throw new ArgumentNullException(nameof(fileDescriptor));
        }

        string fullPath = fileDescriptor.FullPath;
        // The file is checked up front, so a missing file fails with FileNotFoundException before
        // any request is built or sent.
        if (_fileSystemHandler.FileExists(fullPath) == false)
        {
            throw new FileNotFoundException($"File {fullPath} not found.");
        }

        _logger.LogInformation("Starting event metadata file upload. File path: {fullPath}", fullPath);

        // Declared before the form so it is disposed after it, since using-declarations dispose in
        // reverse order; the form's StreamContent reads from this stream while the request is
        // sent.
        await using var fileStream = _fileSystemHandler.OpenFileForReading(fullPath);

        // The transfer hash travels as a plain text part next to the zip, which is sent under the
        // descriptor's file name.
        using var form = new MultipartFormDataContent
        {
            { new StringContent(transferHash), ParameterNames.TransferHash },
            { new StreamContent(fileStream), ParameterNames.MetadataZip, fileDescriptor.Name }
        };

        var request = new HttpRequestMessage(HttpMethod.Post, RecordingEventsBaseEndpoint);
        request.Content = form;

        request.Headers.Add(HeaderNames.ReidHeader, reid);
        request.Headers.Add(HeaderNames.DeviceIdHeader, deviceId.ToString());
        request.Headers.Add(HeaderNames.DeviceSerialNumberHeader, serialNumber);
        // The zip is addressed by the fixed RecordingEvent.DefaultMetadataFileNumber, and the same
        // number is used as the index for the progress events raised during the send.
        request.Headers.Add(HeaderNames.FileIndexHeader, RecordingEvent.DefaultMetadataFileNumber.ToString());

        using HttpResponseMessage result = await ProgressTracking.Run(fileStream,
            () => SendRequestAsync(request, true),
            u => progressTracker.HandleHttpSendProgressEvent(RecordingEvent.DefaultMetadataFileNumber, u));

        // Passing true makes a 404 throw inside SendRequestAsync, so the reply here is always 2xx:
        // either this 204 or one whose JSON body carries the status.
        if (result.StatusCode == HttpStatusCode.NoContent)
        {
            return RecordingEventStatus.Incomplete;
        }

        var recordingEventResponse = await DeserializeResponseAsync<RecordingEventResponse>(result);

        _logger.LogInformation("Event metadata file uploaded. File path: {fullPath}. Status: {status}", fullPath, recordingEventResponse.Status);

        return recordingEventResponse.Status;
    }

    /// <summary>
    /// Uploads one encrypted asset for an existing event. The asset passed in is mutated with
    /// the returned Id and Status and handed back, so the caller's object reflects the server
    /// state.
    /// </summary>
    public async Task<RecordingEventAsset> UploadAssetFileAsync(string serialNumber, string reid, RecordingEventAsset asset, IFileProgressTracker progressTracker)
    {
        // reid becomes part of the URL path below, so a blank value is rejected before anything
        // else is checked.
        if (string.IsNullOrWhiteSpace(reid))
        {
            throw new ArgumentException($"{nameof(reid)} must not be null or empty.");
        }

        if (asset == null)
        {
            throw new ArgumentNullException(nameof(asset));
        }

        string fullPath = asset.FileDescriptor.FullPath;

        if (_fileSystemHandler.FileExists(fullPath) == false)
        {
            throw new FileNotFoundException($"File {fullPath} not found.");
        }

        _logger.LogInformation("Starting asset file upload. File path: {fullPath}", fullPath);

        // For example, reid "abc" gives "api/ecm/recording-events/abc/assets/upload-encrypted".
        var endpoint = $"{RecordingEventsBaseEndpoint}/{reid}/assets/upload-encrypted";
        
        await using var fileStream = _fileSystemHandler.OpenFileForReading(fullPath);

        using var form = new MultipartFormDataContent
        {
            { new StringContent(asset.TransferHash), ParameterNames.TransferHash },
            { new StreamContent(fileStream), ParameterNames.Data, asset.FileDescriptor.Name }
        };

        var request = new HttpRequestMessage(HttpMethod.Post, endpoint);
        request.Content = form;

        request.Headers.Add(HeaderNames.ReidHeader, reid);
        request.Headers.Add(HeaderNames.DeviceSerialNumberHeader, serialNumber);
        // asset.Index is both the file-index header and the progress index, so the service and the
        // tracker see the same number for this file.
        request.Headers.Add(HeaderNames.FileIndexHeader, asset.Index.ToString());

        using HttpResponseMessage result = await ProgressTracking.Run(fileStream, 
            () => SendRequestAsync(request, true),
            u => progressTracker.HandleHttpSendProgressEvent(asset.Index, u));

        // Unlike the metadata upload there is no 204 branch: every 2xx reply must carry an
        // AssetResponse body, and an empty body makes deserialization throw.
        var assetResponse = await DeserializeResponseAsync<AssetResponse>(result);

        _logger.LogInformation("Asset file uploaded. File path: {fullPath}. Status: {status}", fullPath, assetResponse.AssetStatusType);

        asset.Id = assetResponse.Id;
        asset.Status = assetResponse.AssetStatusType;

        return asset;
    }

    /// <summary>
    /// Polls the event's complete endpoint with PUT until a status file arrives, then streams it to
    /// fullPathToSave. With handleNotFoundAsError left false, a 404 counts like a 204, as a failed
    /// attempt that is retried; passing true makes a 404 throw at once. At most maxRetries + 1
    /// requests are made, the last one with ?force=true.
    /// </summary>
    public async Task DownloadEventStatusFileAsync(string reid, string fullPathToSave, string deviceSerialNumber, IEventStatusProgressTracker progressTracker, bool handleNotFoundAsError = false)
    {
        if (string.IsNullOrWhiteSpace(reid))
        {
            throw new ArgumentException($"{nameof(reid)} must not be null or empty.");
        }

        if (string.IsNullOrWhiteSpace(fullPathToSave))
        {
            throw new ArgumentException($"{nameof(fullPathToSave)} must not be null or empty.");
        }

        if (string.IsNullOrWhiteSpace(deviceSerialNumber))
        {
            throw new ArgumentException($"{nameof(deviceSerialNumber)} must not be null or empty.");
        }

        string endpoint = $"{RecordingEventsBaseEndpoint}/{reid}/complete";
        // Worked example: with a count of 3, attempts 1 to 3 call ".../complete" as is, and
        // attempt 4 has requestCount 4 > 3, so it is the forced last try; with 0, the very first
        // attempt is already forced and is the only one.
        int maxRetries = _ecmClientConfiguration.DownloadEventStatusFileRetryCount;
        bool isLastRetryAttempt;
        int requestCount = 0;

        do
        {
            // Abort is only observed between attempts, so a request or delay already under way
            // runs to its end before the ProcessAbortedException.
            if (progressTracker.ProcessAborted)
            {
                throw new ProcessAbortedException("Event status download aborted.");
            }

            requestCount++;
            isLastRetryAttempt = requestCount > maxRetries;

            _logger.LogInformation("Attempting to download event status file. Attempt {requestCount}. File path: {fullPathToSave}", requestCount, fullPathToSave);

            if (isLastRetryAttempt)
            {
                // This is appended only once, because the loop ends after the attempt that sets
                // isLastRetryAttempt.
                endpoint += "?force=true";
            }

            using var request = new HttpRequestMessage(HttpMethod.Put, endpoint);
            request.Headers.Add(HeaderNames.DeviceSerialNumberHeader, deviceSerialNumber);
            request.Headers.Add(HeaderNames.ReidHeader, reid);

            using HttpResponseMessage result = await SendRequestAsync(request, handleNotFoundAsError);

            // Any other status reaching this line is 2xx, since SendRequestAsync throws for the
            // rest; 204 and an allowed 404 both count as a failed attempt.
            if (result.StatusCode != HttpStatusCode.NoContent && result.StatusCode != HttpStatusCode.NotFound)
            {
                await SaveResponseStreamAsync(result, fullPathToSave);

                // Success reports full progress by passing maxRetries for both values, however
                // many attempts it took.
                progressTracker.RefreshProgress(maxRetries, maxRetries);

                _logger.LogInformation("Event status file {fileName} successfully downloaded.", fullPathToSave);

                return;
            }

            // Reports attempts made against maxRetries; on the forced attempt requestCount is
            // maxRetries + 1, one above the total.
            progressTracker.RefreshProgress(maxRetries, requestCount);

            _logger.LogInformation("Attempt {requestCount} for downloading an event status file failed. File path: {fullPathToSave}", requestCount, fullPathToSave);

            // The delay also runs after the forced attempt fails, so the exception below comes one
            // DownloadEventStatusDelay later.
            await Task.Delay(_ecmClientConfiguration.DownloadEventStatusDelay);

        } while (isLastRetryAttempt == false);

        // Reached only when every attempt, the forced one included, got 204 or 404.
        throw new EcmClientException("Unable to get an event status file from the ECM API.");
    }

    /// <summary>
    /// Uploads the DVR public key file as a multipart form with no transfer hash and no progress
    /// tracking, identifying the device by serial number and by the id from
    /// publicKey.GetDeviceId(). The reply body is never read: success means SendRequestAsync did
    /// not throw.
    /// </summary>
    public async Task UploadDvrPublicKeyFileAsync(DvrPublicKey publicKey)
    {
        if (publicKey == null)
        {
            throw new ArgumentNullException(nameof(publicKey));
        }

        string fullPath = publicKey.FileDescriptor.FullPath;

        if (_fileSystemHandler.FileExists(fullPath) == false)
        {
            throw new FileNotFoundException($"File {fullPath} not found.");
        }

        _logger.LogInformation("Starting DVR public key upload. Device serial number - {serialNumber}", publicKey.DeviceSerial);
        
        var endpoint = "api/ecm/public-keys";

        await using var fileStream = _fileSystemHandler.OpenFileForReading(fullPath);

        using var form = new MultipartFormDataContent
        {
            { new StreamContent(fileStream), ParameterNames.Data, publicKey.FileDescriptor.Name }
        };

        var request = new HttpRequestMessage(HttpMethod.Post, endpoint);
        request.Content = form;

        request.Headers.Add(HeaderNames.DeviceSerialNumberHeader, publicKey.DeviceSerial);
        request.Headers.Add(HeaderNames.DeviceIdHeader, publicKey.GetDeviceId().ToString());

        using var result = await SendRequestAsync(request, true);

        _logger.LogInformation("DVR public key uploaded. Device serial number - {serialNumber}", publicKey.DeviceSerial);
    }

    /// <summary>
    /// Takes no argument checks and fetches the key with GET, streaming the body straight to
    /// fullPathToSave. Because true is passed, a 404 throws, so whatever 2xx body arrives, empty or
    /// not, is written as the file.
    /// </summary>
    public async Task DownloadELPublicKeyAsync(string fullPathToSave, string deviceSerialNumber)
    {
        string endpoint = "api/ecm/public-keys/el/encrypted";

        var request = new HttpRequestMessage(HttpMethod.Get, endpoint);
        request.Headers.Add(HeaderNames.DeviceSerialNumberHeader, deviceSerialNumber);

        using HttpResponseMessage result = await SendRequestAsync(request, true);

        await SaveResponseStreamAsync(result, fullPathToSave);
    }

    /// <summary>
    /// Downloads the officer list for a device configuration; a 204 raises EcmClientException, any
    /// other 2xx body is saved to fullPathToSave, and a 404 throws inside SendRequestAsync.
    /// </summary>
    public async Task DownloadOfficerListAsync(string deviceConfigurationId, string deviceSerialNumber, string fullPathToSave)
    {
        if (string.IsNullOrWhiteSpace(deviceConfigurationId))
        {
            throw new ArgumentException($"{nameof(deviceConfigurationId)} must not be null or empty.");
        }

        if (string.IsNullOrWhiteSpace(fullPathToSave))
        {
            throw new ArgumentException($"{nameof(fullPathToSave)} must not be null or empty.");
        }

        if (string.IsNullOrWhiteSpace(deviceSerialNumber))
        {
            throw new ArgumentException($"{nameof(deviceSerialNumber)} must not be null or empty.");
        }

        _logger.LogInformation("Downloading officer list into file: {fullPathToSave}", fullPathToSave);

        // For example, configuration id "cfg1" gives "api/ecm/configurations/cfg1/officers".
        string endpoint = $"api/ecm/configurations/{deviceConfigurationId}/officers";

        var request = new HttpRequestMessage(HttpMethod.Get, endpoint);
        request.Headers.Add(HeaderNames.DeviceSerialNumberHeader, deviceSerialNumber);

        using HttpResponseMessage result = await SendRequestAsync(request, true);

        if (result.StatusCode != HttpStatusCode.NoContent)
        {
            await SaveResponseStreamAsync(result, fullPathToSave);

            _logger.LogInformation("Officer list {fileName} successfully downloaded.", fullPathToSave);

            return;
        }

        throw new EcmClientException("Unable to get an officer list from the ECM API.");
    }

    /// <summary>
    /// Follows the same pattern as the officer list, addressed by device id: a 204 throws
    /// EcmClientException and any other 2xx body is saved to the file.
    /// </summary>
    public async Task DownloadConfigAsync(Guid deviceId, string deviceSerialNumber, string fullPathToSave)
    {
        if (string.IsNullOrWhiteSpace(deviceSerialNumber))
        {
            throw new ArgumentException($"{nameof(deviceSerialNumber)} must not be null or empty.");
        }

        if (string.IsNullOrWhiteSpace(fullPathToSave))
        {
            throw new ArgumentException($"{nameof(fullPathToSave)} must not be null or empty.");
        }

        _logger.LogInformation("Downloading device configuration into the file: {fullPathToSave}", fullPathToSave);

        // The Guid is interpolated in its default hyphenated form.
        string endpoint = $"{DevicesBaseEndpoint}/{deviceId}/configuration";

        using var request = new HttpRequestMessage(HttpMethod.Get, endpoint);
        request.Headers.Add(HeaderNames.DeviceSerialNumberHeader, deviceSerialNumber);
        
        using HttpResponseMessage result = await SendRequestAsync(request, true);

        if (result.StatusCode != HttpStatusCode.NoContent)
        {
            await SaveResponseStreamAsync(result, fullPathToSave);

            _logger.LogInformation("Device configuration successfully downloaded for DeviceId: {deviceId}.", deviceId);

            return;
        }

        throw new EcmClientException("Unable to get a device configuration from the ECM API.");
    }

    /// <summary>
    /// Posts the registration as JSON and writes the DeviceId from the reply back into the passed
    /// object, so the caller's instance holds the id assigned by the service afterwards. Unlike the
    /// other device calls, no serial-number header is added here.
    /// </summary>
    public async Task UploadRegistrationMetadataAsync(DeviceRegistration registrationMetadata)
    {
        if (registrationMetadata == null)
        {
            throw new ArgumentNullException(nameof(registrationMetadata));
        }

        _logger.LogInformation("Uploading device registration metadata for device with serial number: {deviceSerialNumber}", registrationMetadata.SerialNumber);

        // The same options serialize this body and read the RegistrationResponse below.
        string requestBodyJson = JsonSerializer.Serialize(registrationMetadata, _serializerOptions.CurrentSetup);

        using var content = new StringContent(requestBodyJson, Encoding.UTF8, "application/json");
        using var request = new HttpRequestMessage(HttpMethod.Post, DevicesBaseEndpoint) { Content = content };
        using var result = await SendRequestAsync(request, true);

        var registrationResponse = await DeserializeResponseAsync<RegistrationResponse>(result);
        registrationMetadata.DeviceId = registrationResponse.DeviceId;

        _logger.LogInformation("Device registration metadata uploaded. Device serial number: {deviceSerialNumber}. Received DeviceId: {deviceId}",
            registrationMetadata.SerialNumber, registrationMetadata.DeviceId);
    }

    /// <summary>
    /// Creates a state capture by posting the device id and file name as JSON, with the serial
    /// number as a header, and returns a StateCaptureAsset built from the reply's Id and Status.
    /// The upload and status methods below address a capture by an id in their URL path.
    /// </summary>
    public async Task<StateCaptureAsset> CreateStateCaptureAsync(string fileName, Guid deviceId, string deviceSerialNumber)
    {
        _logger.LogInformation("Starting state capture creation");

        var createStateCaptureRequest = new CreateStateCaptureRequest
        {
            DeviceId=deviceId,
            FileName = fileName,
        };

        string requestBodyJson = JsonSerializer.Serialize(createStateCaptureRequest, _serializerOptions.CurrentSetup);

        using var createStateCaptureHttpRequest = new HttpRequestMessage(HttpMethod.Post, StateCapturesBaseEndpoint)
        {
            Content = new StringContent(requestBodyJson, Encoding.UTF8, "application/json"),
        };

        createStateCaptureHttpRequest.Headers.Add(HeaderNames.DeviceSerialNumberHeader, deviceSerialNumber);

        using HttpResponseMessage result = await SendRequestAsync(createStateCaptureHttpRequest, true);

        var createStateCaptureResponse = await DeserializeResponseAsync<StateCaptureResponse>(result);

        _logger.LogInformation("State capture created. File name: {fileName}. Status: {status}", fileName, createStateCaptureResponse.Status);

        return new StateCaptureAsset
        {
            Id = createStateCaptureResponse.Id,
            Status = createStateCaptureResponse.Status,
        };
    }

    /// <summary>
    /// Uploads the capture file to the capture's upload endpoint with the same multipart shape as
    /// an asset upload, a hash part plus a data part, and reports progress under
    /// stateCapture.Index. It returns a new StateCaptureAsset built from the reply and leaves the
    /// passed StateCapture unchanged.
    /// </summary>
    public async Task<StateCaptureAsset> UploadStateCaptureFileAsync(StateCapture stateCapture, Guid stateCaptureId, IFileProgressTracker progressTracker)
    {
        if(stateCapture.FileDescriptor == null)
        {
            // nameof on a member access yields only the member name, so the exception's parameter
            // name is "FileDescriptor".
            throw new ArgumentNullException(nameof(stateCapture.FileDescriptor));
        }

        string fullPath = stateCapture.FileDescriptor.FullPath;

        _logger.LogInformation("Starting state capture file upload. File path: {fullPath}", fullPath);

        // The capture id is interpolated into the path, giving
        // "api/ecm/state-captures/{id}/upload".
        var uploadStateCaptureHttpRequestEndpoint = $"{StateCapturesBaseEndpoint}/{stateCaptureId}/upload";

        await using var fileStream = _fileSystemHandler.OpenFileForReading(fullPath);

        using var form = new MultipartFormDataContent
            {
                { new StringContent(stateCapture.TransferHash), ParameterNames.TransferHash },
                { new StreamContent(fileStream), ParameterNames.Data, stateCapture.FileDescriptor.Name },
            };

        using var uploadStateCaptureHttpRequest = new HttpRequestMessage(HttpMethod.Post, uploadStateCaptureHttpRequestEndpoint)
        {
            Content = form,
        };

        uploadStateCaptureHttpRequest.Headers.Add(HeaderNames.DeviceSerialNumberHeader, stateCapture.DeviceSerial);
        uploadStateCaptureHttpRequest.Headers.Add(HeaderNames.FileIndexHeader, stateCapture.Index.ToString());

        using HttpResponseMessage result = await ProgressTracking.Run(fileStream,
            () => SendRequestAsync(uploadStateCaptureHttpRequest, true),
            u => progressTracker.HandleHttpSendProgressEvent(stateCapture.Index, u));

        var uploadStateCaptureResponse = await DeserializeResponseAsync<StateCaptureResponse>(result);

        _logger.LogInformation("State capture file uploaded. File path: {fullPath}. Status: {status}", fullPath, uploadStateCaptureResponse.Status);

        return new StateCaptureAsset
        {
            Id = uploadStateCaptureResponse.Id,
            Status = uploadStateCaptureResponse.Status,
        };
    }

    /// <summary>
    /// Polls the capture's status endpoint with GET, reusing the event-status retry count and delay
    /// settings. It differs from the event version in two ways: only a 200 counts as success, and a
    /// 404 always throws because true is passed. The argument checks use IsNullOrEmpty, so
    /// whitespace-only values get through.
    /// </summary>
    public async Task DownloadStateCaptureStatusFileAsync(Guid stateCaptureId, string deviceSerialNumber, string fullPathToSave, IStateCaptureStatusProgressTracker progressTracker)
    {
        if (string.IsNullOrEmpty(deviceSerialNumber))
        {
            throw new ArgumentException($"{nameof(deviceSerialNumber)} must not be null or empty.");
        }

        if (string.IsNullOrEmpty(fullPathToSave))
        {
            throw new ArgumentException($"{nameof(fullPathToSave)} must not be null or empty.");
        }

        // The same forced-last-attempt scheme applies: with a count of 2, attempts 1 and 2 are
        // normal and attempt 3 adds ?force=true.
        var endpoint = $"{StateCapturesBaseEndpoint}/{stateCaptureId}/status";
        int maxRetries = _ecmClientConfiguration.DownloadEventStatusFileRetryCount;
        bool isLastRetryAttempt;
        int requestCount = 0;

        do
        {
            if (progressTracker.ProcessAborted)
            {
                throw new ProcessAbortedException("State capture status download aborted.");
            }

            requestCount++;
            isLastRetryAttempt = requestCount > maxRetries;

            _logger.LogInformation("Attempting to get state capture status file. Attempt {requestCount}.", requestCount);

            if (isLastRetryAttempt)
            {
                endpoint += "?force=true";
            }

            using var request = new HttpRequestMessage(HttpMethod.Get, endpoint);
            request.Headers.Add(HeaderNames.DeviceSerialNumberHeader, deviceSerialNumber);

            using HttpResponseMessage result = await SendRequestAsync(request, true);

            // Any other 2xx, such as 202 or 204, counts as a failed attempt and is retried.
            if (result.StatusCode == HttpStatusCode.OK)
            {
                await SaveResponseStreamAsync(result, fullPathToSave);

                progressTracker.RefreshProgress(maxRetries, maxRetries);

                _logger.LogInformation("State capture status file {fileName} successfully downloaded.", fullPathToSave);

                return;
            }

            progressTracker.RefreshProgress(maxRetries, requestCount);

            _logger.LogInformation("Attempt {requestCount} for downloading a state capture status file failed. File path: {fullPathToSave}", requestCount, fullPathToSave);

            await Task.Delay(_ecmClientConfiguration.DownloadEventStatusDelay);

        } while (isLastRetryAttempt == false);

        throw new EcmClientException("Unable to get a state capture status file from the ECM API.");
    }

    /// <summary>
    /// Fetches the latest firmware descriptor for a device and copies FirmwareId, PackageDataUrl
    /// and Version into the application model.
    /// </summary>
    public async Task<DeviceLatestFirmware> GetDeviceLatestFirmwareInfoAsync(Guid deviceId, string deviceSerialNumber)
    {
        if (string.IsNullOrWhiteSpace(deviceSerialNumber))
        {
            throw new ArgumentException($"{nameof(deviceSerialNumber)} must not be null or empty.");
        }

        string endpoint = $"{DevicesBaseEndpoint}/{deviceId}/firmware/latest";

        using var request = new HttpRequestMessage(HttpMethod.Get, endpoint);
        request.Headers.Add(HeaderNames.DeviceSerialNumberHeader, deviceSerialNumber);

        using HttpResponseMessage result = await SendRequestAsync(request, true);

        if (result.IsSuccessStatusCode)
        {
            var deviceLatestFirmware = await DeserializeResponseAsync<DeviceLatestFirmwareResponse>(result);
            return new DeviceLatestFirmware
            {
                FirmwareId = deviceLatestFirmware.FirmwareId,
                PackageDataUrl = deviceLatestFirmware.PackageDataUrl,
                Version= deviceLatestFirmware.Version,
            };
        }

        throw new EcmClientException("Unable to get a device latest firmware info from the ECM API.");
    }

    /// <summary>
    /// Requests firmware data from a Uri the caller supplies rather than a fixed endpoint, then
    /// maps the reply, including its nested checksum type and value, into EncryptedFirmwareData. A
    /// relative Uri still resolves against the client's BaseAddress.
    /// </summary>
    public async Task<EncryptedFirmwareData> GetEncryptedFirmwareData(Uri firmwareDataUri, string deviceSerialNumber)
    {
        if (string.IsNullOrEmpty(deviceSerialNumber))
        {
            throw new ArgumentException($"{nameof(deviceSerialNumber)} must not be null or empty.");
        }

        using var request = new HttpRequestMessage(HttpMethod.Get, firmwareDataUri);
        request.Headers.Add(HeaderNames.DeviceSerialNumberHeader, deviceSerialNumber);

        using HttpResponseMessage result = await SendRequestAsync(request, true);

        if (result.IsSuccessStatusCode)
        {
            var encryptedFirmwareData = await DeserializeResponseAsync<EncryptedFirmwareDataResponse>(result);
            return new EncryptedFirmwareData
            {
                FileName = encryptedFirmwareData.FileName,
                FileSize = encryptedFirmwareData.FileSize,
                CheckSum = new CheckSum
                {
                    Type= encryptedFirmwareData.CheckSum.Type,
                    Value = encryptedFirmwareData.CheckSum.Value,
                },
                GetEncryptedFirmwareKeyUrl = encryptedFirmwareData.GetEncryptedFirmwareKeyUrl,
                GetEncryptedFirmwarePackageUrl = encryptedFirmwareData.GetEncryptedFirmwarePackageUrl,
            };
        }

        throw new EcmClientException("Unable to successfully download firmware datafrom the ECM API.");
    }

    /// <summary>
    /// Downloads the firmware key package from a caller-supplied Uri and streams the 2xx body to
    /// fullPathToSave.
    /// </summary>
    public async Task DownloadFirmwareKeyPackageAsync(Uri firmwareKeyUri, string fullPathToSave, string deviceSerialNumber)
    {
        if (string.IsNullOrEmpty(deviceSerialNumber))
        {
            throw new ArgumentException($"{nameof(deviceSerialNumber)} must not be null or empty.");
        }

        if (string.IsNullOrWhiteSpace(fullPathToSave))
        {
            throw new ArgumentException($"{nameof(fullPathToSave)} must not be null or empty.");
        }

        using var request = new HttpRequestMessage(HttpMethod.Get, firmwareKeyUri);
        request.Headers.Add(HeaderNames.DeviceSerialNumberHeader, deviceSerialNumber);

        using HttpResponseMessage result = await SendRequestAsync(request, true);

        if (result.IsSuccessStatusCode)
        {
            await SaveResponseStreamAsync(result, fullPathToSave);

            _logger.LogInformation("Firmware key file {fileName} successfully downloaded.", fullPathToSave);

            return;
        }

        throw new EcmClientException("Unable to get a firmware encryption key file from the ECM API.");
    }

    /// <summary>
    /// Calls "health" directly on the HttpClient, bypassing SendRequestAsync, so no status mapping
    /// applies: any non-2xx reply gives false, and any exception is logged by message only and
    /// gives false instead of propagating.
    /// </summary>
    public async Task<bool> HealthCheck()
    {
        try
        {
            HttpResponseMessage httpResponse = await _httpClient.GetAsync("health");
            return httpResponse.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            _logger.LogError("ECM availability request failed: {errorMessage}", ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Requests are sent with ResponseHeadersRead, so the body has not been buffered yet; reading
    /// it as a stream lets the handler copy it into the file as it arrives. The stream is disposed
    /// here, while the caller still owns and disposes the response.
    /// </summary>
    private async Task SaveResponseStreamAsync(HttpResponseMessage result, string fullPathToSave)
    {
        await using var stream = await result.Content.ReadAsStreamAsync();

        await _fileSystemHandler.WriteIntoFileAsync(fullPathToSave, stream);
    }

    /// <summary>
    /// Sends a request and sorts the reply: 2xx is returned; 400 and 500 throw EcmClientException;
    /// 404 throws or is returned depending on handleNotFoundAsError; 503 and 409 throw
    /// TransientEcmAvailabilityErrorException; anything else throws a plain Exception.
    /// </summary>
    private async Task<HttpResponseMessage> SendRequestAsync(HttpRequestMessage request, bool handleNotFoundAsError = true)
    {
        try
        {
            ServicePointManager.Expect100Continue = false;

            // ResponseHeadersRead returns as soon as the headers arrive, leaving the body to
            // DeserializeResponseAsync or SaveResponseStreamAsync, so callers keep the response
            // alive until they have read it.
            var result = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);

            if (result.IsSuccessStatusCode)
            {
                return result;
            }

            if (result.StatusCode == HttpStatusCode.BadRequest)
            {
                // The deserialized validation body goes into the exception message through its
                // string form.
                var validationResponse = await DeserializeResponseAsync<ValidationErrorResponse>(result);
                throw new EcmClientException($"A validation error received from ECM: {validationResponse}");
            }

            if (result.StatusCode == HttpStatusCode.NotFound)
            {
                var message = await result.Content.ReadAsStringAsync();
                var messageToLog = $"Not found (404) status code received from ECM. Response: {message}";

                // Either way the 404 body has already been read into the message; when it is not
                // an error, the response is returned so the caller can branch on its status code.
                if (handleNotFoundAsError)
                {
                    throw new EcmClientException(messageToLog);
                }

                _logger.LogWarning(messageToLog);

                return result;
            }

            if (result.StatusCode == HttpStatusCode.InternalServerError)
            {
                var errorResponse = await DeserializeResponseAsync<ErrorResponse>(result);
                throw new EcmClientException($"A server error received from ECM: {errorResponse}");
            }

            // 503 and 409 are classed as transient, separate from the permanent EcmClientException
            // cases above.
            if (result.StatusCode is HttpStatusCode.ServiceUnavailable or HttpStatusCode.Conflict)
            {
                var errorResponse = await DeserializeResponseAsync<ErrorResponse>(result);
                throw new TransientEcmAvailabilityErrorException($"Transient failure: {errorResponse}");
            }

            // Codes not handled above, such as 401 or 403, end here; the response is disposed
            // because it is not returned.
            result.Dispose();
            throw new Exception($"Unsupported status code received from ECM: {result.StatusCode}");
        }
        catch(HttpRequestException ex)
        {
            // Connection-level failures are logged as warnings and rethrown as transient, with the
            // original kept as the inner exception.
            _logger.LogWarning(ex, "Unable to finish the HTTP request.");
            throw new TransientEcmAvailabilityErrorException("Transient network failure.", ex);
        }
        catch (TaskCanceledException ex)
        {
            // HttpClient timeouts surface as TaskCanceledException, so they are classed as
            // transient network failures as well.
            _logger.LogWarning(ex, "Task cancelled exception occurred. Unable to finish the HTTP request.");
            throw new TransientEcmAvailabilityErrorException("Transient network failure.", ex);
        }
        catch (EcmClientException)
        {
            // Rethrown unchanged so the EcmClientException from the status branches skips the
            // error logging below.
            throw;
        }
        catch (Exception ex)
        {
            // Everything else, including the unsupported-status Exception and deserialization
            // failures, is logged as an error and rethrown as is.
            _logger.LogError(ex, "An error occurred while sending a request to ECM.");
            throw;
        }
    }

    /// <summary>
    /// Reads the whole body into a string, then deserializes it with the shared options; an empty
    /// body throws JsonException, while a body of JSON null returns null. Any failure is logged and
    /// rethrown.
    /// </summary>
    private async Task<T> DeserializeResponseAsync<T>(HttpResponseMessage result)
    {
        try
        {
            string responseString = await result.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<T>(responseString, _serializerOptions.CurrentSetup);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unable to deserialize a valid ECM response.");
            throw;
        }
    }
}
