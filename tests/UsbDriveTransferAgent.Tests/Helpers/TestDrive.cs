/*
 * Builds a USB drive folder tree on disk for the transfer service tests: per-device registration,
 * public key, event and state capture files, and status requests. Every write keeps contents.json
 * and files.json in step with what was added. AddDevice must come first for a serial, because the
 * other Add methods look up that serial's in-memory lists and rewrite its contents.json in full
 * each time.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;

namespace UsbDriveTransferAgent.Tests.Helpers;

/// <summary>
/// A USB drive folder as M500 devices leave it: Data/&lt;serial&gt;/ with registration.json,
/// icvPublicKey.zip, contents.json, recordingEvents/, stateCaptures/ and status_request.json.
/// Its root path holds no "Data", which the status file paths would rewrite.
/// </summary>
public class TestDrive
{
    /// <summary>
    /// Per serial, the events and state capture paths for contents.json, plus the state capture
    /// file entries for stateCaptures/files.json. These are kept so each rewrite lists everything
    /// added so far.
    /// </summary>
    private readonly Dictionary<string, (List<object> Events, List<string> StateCaptures, List<object> StateCaptureFiles)> _contents = new();

    public TestDrive(string root = null)
    {
        Root = root ?? Directory.CreateTempSubdirectory("usb-drive").FullName;
        Directory.CreateDirectory(Path.Combine(Root, "Data"));
    }

    public string Root { get; }

    public string DevicePath(string serial) => Path.Combine(Root, "Data", serial);

    /// <summary>
    /// The DVR folder sits beside Data, where the public key download writes per-device output.
    /// </summary>
    public string DvrPath(string serial) => Path.Combine(Root, "DVR", serial);

    /// <summary>
    /// Uppercase hex, since Convert.ToHexString emits uppercase letters.
    /// </summary>
    public static string Sha256(byte[] content) => Convert.ToHexString(SHA256.HashData(content));

    public TestDrive AddDevice(string serial, string configurationId = "cfg-1", bool withPublicKey = true)
    {
        Directory.CreateDirectory(DevicePath(serial));
        WriteJson(Path.Combine(DevicePath(serial), "registration.json"), new
        {
            serialNumber = serial, friendlyName = "DVR " + serial, configVersion = "1", configurationId,
            firmwareVersion = "1.0", deviceType = "M500"
        });
        if (withPublicKey) File.WriteAllBytes(Path.Combine(DevicePath(serial), "icvPublicKey.zip"), Content("key-" + serial, 64));
        // Calling AddDevice again for the same serial resets its lists, which drops earlier events
        // from contents.json.
        _contents[serial] = (new List<object>(), new List<string>(), new List<object>());
        WriteContents(serial);
        return this;
    }

    /// <summary>
    /// An event folder with its metadata and assets; a null asset size lists the asset in
    /// files.json without writing its file, a negative one lists it in the metadata alone.
    /// </summary>
    public string AddEvent(string serial, string reid, bool critical = false, params int?[] assetSizes)
    {
        // The metadata zip holds "<reid>.json", which lists the asset names asset0.mp4, asset1.mp4
        // and so on.
        var folder = Path.Combine(DevicePath(serial), "recordingEvents", reid);
        Directory.CreateDirectory(folder);
        var metadata = Zip(reid + ".json", JsonSerializer.Serialize(new { reid, assets = assetSizes.Select((_, i) => $"asset{i}.mp4") }));
        var files = new List<object> { FileEntry(folder, reid + ".json.zip", metadata) };
        for (var i = 0; i < assetSizes.Length; i++)
        {
            // A null size compares false here, so only negative sizes skip files.json. For sizes
            // {32, null, -1}: asset0 is written (32 bytes) and listed; asset1 is listed with the
            // hash of 16 bytes but not written; asset2 appears in the metadata only.
            if (assetSizes[i] < 0) continue;
            var content = Content($"{reid}-asset-{i}", assetSizes[i] ?? 16);
            files.Add(assetSizes[i] is null
                ? new { filename = $"asset{i}.mp4", transferHash = Sha256(content) }
                : FileEntry(folder, $"asset{i}.mp4", content));
        }
        WriteJson(Path.Combine(folder, "files.json"), new { files });
        _contents[serial].Events.Add(new { reid, critical });
        WriteContents(serial);
        return folder;
    }

    /// <summary>
    /// Lists a REID in contents.json without making its folder.
    /// </summary>
    public void ListEvent(string serial, string reid)
    {
        // Leaves no folder and no files.json, so the event exists only as a contents.json entry.
        _contents[serial].Events.Add(new { reid, critical = false });
        WriteContents(serial);
    }

    public string AddStateCapture(string serial, string identifier, int size = 256)
    {
        var folder = Path.Combine(DevicePath(serial), "stateCaptures");
        Directory.CreateDirectory(folder);
        var relativePath = $"stateCaptures/state_capture_{identifier}.zip";
        var content = Content("capture-" + identifier, size);
        File.WriteAllBytes(Path.Combine(folder, $"state_capture_{identifier}.zip"), content);
        // Both lists grow together. files.json takes hash entries and contents.json takes the bare
        // relative paths.
        _contents[serial].StateCaptureFiles.Add(new { filename = relativePath, transferHash = Sha256(content) });
        _contents[serial].StateCaptures.Add(relativePath);
        WriteJson(Path.Combine(folder, "files.json"), new { files = _contents[serial].StateCaptureFiles });
        WriteContents(serial);
        return Path.Combine(folder, $"state_capture_{identifier}.zip");
    }

    public TestDrive AddStatusRequest(string serial, params string[] reids)
    {
        WriteJson(Path.Combine(DevicePath(serial), "status_request.json"), new { events = reids.Select(reid => new { reid }) });
        return this;
    }

    private static object FileEntry(string folder, string name, byte[] content)
    {
        File.WriteAllBytes(Path.Combine(folder, name), content);
        return new { filename = name, transferHash = Sha256(content) };
    }

    /// <summary>
    /// A zip with one entry, as the devices pack metadata and the ECM its status files.
    /// </summary>
    public static byte[] Zip(string entryName, string content)
    {
        using var memory = new MemoryStream();
        // The archive must be disposed, which closes this inner block, before ToArray. Only then
        // has the zip's central directory been written to the stream.
        using (var archive = new ZipArchive(memory, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(archive.CreateEntry(entryName).Open()))
        {
            writer.Write(content);
        }
        return memory.ToArray();
    }

    public static string ReadZip(string path)
    {
        using var archive = ZipFile.OpenRead(path);
        // Reads only the first entry, matching the one-entry zips built by Zip.
        return new StreamReader(archive.Entries[0].Open()).ReadToEnd();
    }

    /// <summary>
    /// Deterministic content: byte i is the seed character at i mod length plus i, cut to a byte.
    /// For seed "ab" and size 3 this gives 97, 99, 99, so different seeds give different hashes.
    /// </summary>
    private static byte[] Content(string seed, int size) =>
        Enumerable.Range(0, size).Select(i => (byte)(seed[i % seed.Length] + i)).ToArray();

    private void WriteContents(string serial) =>
        WriteJson(Path.Combine(DevicePath(serial), "contents.json"), new { events = _contents[serial].Events, stateCaptures = _contents[serial].StateCaptures });

    private static void WriteJson(string path, object value) =>
        File.WriteAllText(path, JsonSerializer.Serialize(value));
}
