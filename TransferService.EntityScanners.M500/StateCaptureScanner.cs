/*
 * Finds state capture files for each device and turns them into StateCapture entities in one
 * shared list. For every device directory it reads contents.json to get the listed state capture
 * paths. For each path it reads files.json in the stateCaptures subfolder, matches the path to an
 * entry there by file name, checks that the file exists on disk, and records its size, path, hash
 * and identifier. Each failed check is logged and skips that entry or that device.
 */
using Microsoft.Extensions.Logging;
using TransferService.EntityScanners.M500.Interfaces;
using TransferService.Application.Models.TransferableEntities;
using TransferService.Application.Models.TransferableEntities.Devices;
using TransferService.Application.Models.TransferableEntities.StateCaptures;
using TransferService.EntityScanners.M500.Models;
using TransferService.EntityScanners.M500.Extensions;

namespace TransferService.EntityScanners.M500;

internal class StateCaptureScanner : EntityScannerBase, IStateCaptureScanner
{
    /// <summary>
    /// Separator used inside contents.json paths, regardless of the host's
    /// Path.DirectorySeparatorChar.
    /// </summary>
    private static readonly char PathSeparator = '/';
    /// <summary>
    /// GetStateCaptureIdentifier always cuts this many characters (14) from the file name, without
    /// checking that the name actually starts with this prefix.
    /// </summary>
    private static readonly string StateCapturePrefix = "state_capture_";
    public StateCaptureScanner(ILogger<StateCaptureScanner> logger) : base(logger)
    {
    }

    public async Task<TransferableEntityList<StateCapture>> FindStateCapturesAsync(IEnumerable<DeviceDirectory> deviceDirectories)
    {
        TransferableEntityList<StateCapture> stateCaptures = new();

        // Devices are scanned one at a time, and all of them append to the same list, so Index
        // numbering runs on across devices.
        foreach (var deviceDirectory in deviceDirectories)
        {
            await ScanStateCapturesAsync(deviceDirectory.Path, deviceDirectory.SerialNumber, stateCaptures);
        }

        _logger.LogInformation("{stateCapturesCount} state capture(s) found from {deviceCount} device(s).", stateCaptures.Count, deviceDirectories.Count());

        return stateCaptures;
    }

    private async Task ScanStateCapturesAsync(string deviceDir, string deviceSerial, TransferableEntityList<StateCapture> stateCaptures)
    {
        ContentsJsonContent? contentsJsonContent = await GetJsonContent<ContentsJsonContent>(deviceDir, Constants.FileNames.ContentsJson);

        // A null contents.json result, a null list or an empty list each end the scan for this
        // device.
        if (contentsJsonContent?.StateCaptures == null || contentsJsonContent.StateCaptures.Count == 0)
        {
            _logger.LogInformation("There was no state captures extracted from contents.json in {deviceDir} directory.", deviceDir);
            return;
        }

        // Listed captures are resolved only inside this subfolder, so if it is absent nothing from
        // contents.json can be used.
        string stateCaptureDirectory = Path.Combine(deviceDir, Constants.DirectoryNames.StateCapturesDirectory);
        if (!Directory.Exists(stateCaptureDirectory))
        {
            _logger.LogInformation("There was no {stateCaptureDirectory} directory found.", stateCaptureDirectory);
            return;
        }

        foreach (string stateCaptureRelativePath in contentsJsonContent.StateCaptures)
        {
            await ComposeStateCaptureInfoAsync(stateCaptureDirectory, stateCaptureRelativePath, deviceSerial, stateCaptures);
        }
    }

    private async Task ComposeStateCaptureInfoAsync(string stateCaptureDirectory, string stateCaptureRelativePath, string deviceSerial, TransferableEntityList<StateCapture> stateCaptures)
    {
        // GetFilesInfo is called once for every path listed in contents.json, and it looks in the
        // stateCaptures folder rather than the device folder.
        AssetFileList? filesJsonList = await GetFilesInfo(stateCaptureDirectory);

        if (filesJsonList == null || filesJsonList.Files == null || !filesJsonList.Files.Any())
        {
            _logger.LogError("There were no uploadable files extracted from files.json in {stateCaptureDirectory} directory.", stateCaptureDirectory);
            return;
        }

        // The match is an ordinal, case-sensitive comparison against the full relative path
        // exactly as written in contents.json; the first matching entry is used.
        AssetFile? deviceLogFileInfo = filesJsonList.Files.FirstOrDefault(f => f.Filename == stateCaptureRelativePath);
        if (deviceLogFileInfo == null)
        {
            _logger.LogError("No {stateCaptureFilePath} file was found in files.json file.", stateCaptureRelativePath);
            return;
        }

        // Keeps the text after the last '/', so 'x/state_capture_42.bin' gives
        // 'state_capture_42.bin'; when there is no '/', LastIndexOf returns -1, the start index
        // becomes 0 and the whole string is kept.
        string? stateCaptureFileName = stateCaptureRelativePath.Substring(stateCaptureRelativePath.LastIndexOf(PathSeparator) + 1);
        // The file is expected directly in the stateCaptures folder, so any folders named in the
        // relative path are ignored when locating it on disk.
        string? stateCaptureFilePath = Path.Combine(stateCaptureDirectory, stateCaptureFileName);
        var stateCaptureFileInfo = new FileInfo(stateCaptureFilePath);

        if (!stateCaptureFileInfo.Exists)
        {
            _logger.LogError("Corresponding file {stateCaptureFilePath} does not exist in the file system.", stateCaptureFilePath);
            return;
        }

        var stateCapture = new StateCapture
        {
            Identifier = GetStateCaptureIdentifier(stateCaptureFileName),
            DeviceSerial = deviceSerial,
            ContainingFolder = stateCaptureDirectory,
            FileDescriptor = new FileDescriptor(stateCaptureFileInfo.GetFileSizeInKilobytes(), stateCaptureFilePath),
            TransferHash = deviceLogFileInfo.TransferHash
        };

        // Index is set after Add, giving the 1-based position in the list shared by all devices:
        // the first capture gets 1.
        stateCaptures.Add(stateCapture);
        stateCapture.Index = stateCaptures.Count;

        filesJsonList.Files.Remove(deviceLogFileInfo);
    }

    /// <summary>
    /// When files.json is absent this returns an already completed task holding null, so the
    /// caller's null check covers that case too.
    /// </summary>
    private Task<AssetFileList?> GetFilesInfo(string stateCaptureDirectory)
    {
        string filesJsonPath = Path.Combine(stateCaptureDirectory, Constants.FileNames.FilesJson);

        if (!File.Exists(filesJsonPath))
        {
            _logger.LogError("{filesJsonPath} does not exist.", filesJsonPath);
            return Task.FromResult<AssetFileList?>(null);
        }

        return DeserializeFileContent<AssetFileList>(filesJsonPath);
    }

    private string GetStateCaptureIdentifier(string fileName)
    {
        // Drops the first 14 characters whatever they are; a name shorter than the prefix makes
        // Substring throw ArgumentOutOfRangeException.
        string noPrefixPart = fileName.Substring(StateCapturePrefix.Length);

        // A name equal to the prefix leaves an empty string, so a random GUID string becomes the
        // identifier instead.
        if (string.IsNullOrEmpty(noPrefixPart))
        {
            return Guid.NewGuid().ToString();
        }

        // Keeps the text up to the first dot, e.g. 'state_capture_42.bin' becomes '42.bin' and
        // then '42'.
        return noPrefixPart.Split('.')[0];
    }
}
