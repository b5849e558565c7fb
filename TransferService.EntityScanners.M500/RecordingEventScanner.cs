/*
 * Builds recording events for each device from its contents JSON, then fills in each event's
 * metadata file and assets from the event folder's files JSON. Control runs from the device loop
 * into one call per listed event, then into one asset pass, all appending to a single shared list.
 * Folder and metadata paths built from JSON are checked to resolve under their parent before use.
 */
using TransferService.Application.Models.TransferableEntities.Devices;
using TransferService.Application.Models.TransferableEntities;
using TransferService.EntityScanners.M500.Extensions;
using TransferService.Application.Models.TransferableEntities.RecordingEvents;
using Microsoft.Extensions.Logging;
using TransferService.EntityScanners.M500.Interfaces;
using Constants = TransferService.EntityScanners.M500.Constants;
using TransferService.EntityScanners.M500.Models;

namespace TransferService.EntityScanners.M500;

internal class RecordingEventScanner(ILogger<RecordingEventScanner> logger)
    : EntityScannerBase(logger), IRecordingEventScanner
{
    public async Task<TransferableEntityList<RecordingEvent>> FindRecordingEvents(
        IEnumerable<DeviceDirectory> deviceDirectories)
    {
        _logger.LogInformation("Starting recording event scanning process.");

        var recordingEvents = new TransferableEntityList<RecordingEvent>();
        foreach (var deviceDirectory in deviceDirectories)
        {
            await ScanRecordingEvents(deviceDirectory.Path, deviceDirectory.SerialNumber, recordingEvents);
        }

        _logger.LogInformation("{eventCount} event(s) found from {deviceCount} device(s).",
            recordingEvents.Count, deviceDirectories.Count());

        return recordingEvents;
    }

    private async Task ScanRecordingEvents(string deviceDir, string deviceSerial,
        TransferableEntityList<RecordingEvent> recordingEvents)
    {
        _logger.LogInformation("Looking for recording events in {deviceDir}.", deviceDir);

        var contentsJson = await GetJsonContent<ContentsJsonContent>(deviceDir, Constants.FileNames.ContentsJson);
        // A missing or unreadable contents file gives null, which ends the scan for this device
        // the same way an empty event list does.
        if (contentsJson?.Events is null || contentsJson.Events.Count == 0)
        {
            _logger.LogInformation("There were no recording events extracted from contents.json in {deviceDir} directory.", deviceDir);
            return;
        }

        foreach (var contentEntry in contentsJson.Events)
        {
            // Colons are swapped for underscores to form the folder name, e.g. Reid "a:b" maps to
            // folder "a_b".
            var safeREID = contentEntry.Reid.Replace(":", "_");

            var recordingEventsDirectory = Path.Combine(deviceDir, Constants.DirectoryNames.RecordingEventsDirectory);
            var eventDirectoryPath = Path.Combine(recordingEventsDirectory, safeREID);
            // A Reid such as "../x" resolves outside the events folder and is skipped with an
            // error.
            if (!IsInsideDirectory(recordingEventsDirectory, eventDirectoryPath))
            {
                _logger.LogError("Recording event {reid} does not resolve to a folder inside {deviceDir}.", contentEntry.Reid, deviceDir);
                continue;
            }

            if (!Directory.Exists(eventDirectoryPath))
            {
                continue;
            }

            await ComposeEventInfo(eventDirectoryPath, deviceSerial, contentEntry, recordingEvents);
        }
    }

    private async Task ComposeEventInfo(string eventDirectory, string deviceSerial,
        RecordingEventEntry recordingEvent, TransferableEntityList<RecordingEvent> recordingEvents)
    {
        // The reverse swap turns every underscore into a colon, so a Reid that already held an
        // underscore comes back changed, e.g. "a_b" becomes "a:b".
        var newEvent = new RecordingEvent
        {
            DeviceSerial = deviceSerial,
            Reid = recordingEvent.Reid.Replace("_", ":"),
            IsCritical = recordingEvent.Critical,
            Priority = recordingEvent.UploadPriority,
            ContainingFolder = eventDirectory,
            CreationTime = new DirectoryInfo(eventDirectory).CreationTimeUtc
        };

        // The event is added before any file checks, so later early returns leave it without
        // MetadataFile or Assets rather than dropping it.
        recordingEvents.Add(newEvent);

        var assetsInfo = await GetAssetInfo(eventDirectory);
        if (assetsInfo is null || assetsInfo.Files is null || assetsInfo.Files.Count == 0)
        {
            _logger.LogInformation("There were no uploadable files extracted from files.json in {eventDirectory} directory.", eventDirectory);
            return;
        }

        foreach (var file in assetsInfo.Files)
        {
            // Any directory part in a listed name is dropped, so lookups and later paths use only
            // the name inside this event folder.
            file.Filename = Path.GetFileName(file.Filename);
        }

        //METADATA
        var metadataFileName = recordingEvent.Reid + ".json.zip";
        // The metadata name is built from the unchanged Reid, e.g. "a:b" gives "a:b.json.zip", and
        // must match a listed name exactly.
        var metadataFile = assetsInfo.Files.Find(f => f.Filename == metadataFileName);
        if (metadataFile is null)
        {
            _logger.LogError(
                "Corresponding metadata descriptor file not found in files.json. File name: {metadataFileName}", metadataFileName);
            return;
        }

        var metadataFilePath = Path.Combine(eventDirectory, metadataFileName);
        if (!IsInsideDirectory(eventDirectory, metadataFilePath))
        {
            _logger.LogError("Metadata descriptor file {metadataFileName} does not resolve to a file inside {eventDirectory}.", metadataFileName, eventDirectory);
            return;
        }

        var metadataFileInfo = new FileInfo(metadataFilePath);
        if (!metadataFileInfo.Exists)
        {
            _logger.LogError("Corresponding metadata descriptor file {metadataFilePath} does not exist in the file system.", metadataFilePath);
            return;
        }

        // The entry is removed only after its file is found on disk, so the remaining entries
        // become the assets and the metadata file is not counted as one.
        assetsInfo.Files.Remove(metadataFile);

        var metadataFileSizeInKb = metadataFileInfo.GetFileSizeInKilobytes();
        newEvent.MetadataFile = new(metadataFileSizeInKb, metadataFilePath);
        newEvent.MetadataTransferHash = metadataFile.TransferHash;

        //ASSETS
        newEvent.Assets = ScanAssets(eventDirectory, assetsInfo.Files);
    }

    private async Task<AssetFileList?> GetAssetInfo(string eventDirectory)
    {
        string filesJsonPath = Path.Combine(eventDirectory, Constants.FileNames.FilesJson);
        if (!File.Exists(filesJsonPath))
        {
            _logger.LogError("{filesJsonPath} does not exist.", filesJsonPath);
            return null;
        }

        return await DeserializeFileContent<AssetFileList>(filesJsonPath);
    }

    /// <summary>
    /// Keeps one asset per listed entry, in list order, even when its file is missing; such an
    /// asset has a hash and index but no FileDescriptor.
    /// </summary>
    private List<RecordingEventAsset> ScanAssets(string eventDirectory, List<AssetFile> assetFiles)
    {
        var assets = new List<RecordingEventAsset>();

        foreach (var assetFile in assetFiles)
        {
            // Count is read before the add, so indexes start at 2: the first asset gets 2, the
            // second gets 3.
            assets.Add(new()
            {
                TransferHash = assetFile.TransferHash,
                Index = assets.Count + 2
            });

            var assetFilePath = Path.Combine(eventDirectory, assetFile.Filename);
            var assetFileInfo = new FileInfo(assetFilePath);
            if (assetFileInfo.Exists)
            {
                var sizeInKb = assetFileInfo.GetFileSizeInKilobytes();
                assets.Last().FileDescriptor = new(sizeInKb, assetFilePath);
            }
            else
            {
                _logger.LogInformation("Asset file {assetPath} does not exist.", assetFilePath);
            }
        }

        return assets;
    }

    /// <summary>
    /// Both paths are made absolute and normalized, and the base gets exactly one trailing
    /// separator. That way a sibling such as "events2" doesn't match "events", and the base itself
    /// doesn't count as inside. The ordinal comparison is case-sensitive.
    /// </summary>
    private static bool IsInsideDirectory(string baseDirectory, string path)
    {
        var fullBase = Path.TrimEndingDirectorySeparator(Path.GetFullPath(baseDirectory)) + Path.DirectorySeparatorChar;
        var fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
    }

}
