// Stand-in for the ECM API that the transfer service uploads to and downloads from.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ServerStandIn;

/// <summary>
/// What the ECM stand-in received, kept in memory. Officer lists, configurations and firmware come
/// from the data folder named at start: officers/&lt;configurationId&gt;.zip,
/// configurations/&lt;device serial&gt;.zip, firmware/&lt;version&gt;.crypt with its key firmware/&lt;version&gt;.zip.
/// </summary>
public class EcmState
{
    public EcmState(string dataFolder)
    {
        DataFolder = dataFolder ?? Path.Combine(AppContext.BaseDirectory, "ecm-data");
        using var key = RSA.Create(2048);
        ElPublicKeyPem = key.ExportSubjectPublicKeyInfoPem();
    }

    public string DataFolder { get; }
    public string ElPublicKeyPem { get; }
    public ConcurrentDictionary<string, Guid> Devices { get; } = new();
    public ConcurrentDictionary<string, byte[]> PublicKeys { get; } = new();
    public ConcurrentDictionary<string, EcmRecordingEvent> RecordingEvents { get; } = new();
    public ConcurrentDictionary<Guid, EcmStateCapture> StateCaptures { get; } = new();

    public string DeviceSerial(Guid deviceId) => Devices.FirstOrDefault(d => d.Value == deviceId).Key;
}

public class EcmRecordingEvent
{
    public Guid Id { get; } = Guid.NewGuid();
    public string Reid { get; init; }
    public Guid DeviceId { get; init; }
    public int ExpectedAssets { get; init; }
    public ConcurrentDictionary<int, Guid> Assets { get; } = new();
    public bool IsComplete => Assets.Count >= ExpectedAssets;
}

public class EcmStateCapture
{
    public Guid Id { get; } = Guid.NewGuid();
    public Guid DeviceId { get; init; }
    public string FileName { get; init; }
    public bool Uploaded { get; set; }
}

public record CreateStateCapture(Guid DeviceId, string FileName);

public static class EcmApi
{
    public const string HashMismatch = "HASH_MISMATCH";

    public static void MapEcm(this WebApplication app, EcmState state)
    {
        app.MapGet("health", () => Results.Ok());

        // Every ECM call names its tenant.
        app.Use(async (context, next) =>
        {
            if (context.Request.Path.StartsWithSegments("/api/ecm") && !context.Request.Headers.ContainsKey("X-WG-Tenant-Id"))
            {
                await ValidationError("TENANT_REQUIRED", "X-WG-Tenant-Id header is required.").ExecuteAsync(context);
                return;
            }
            await next();
        });

        app.MapPost("api/ecm/devices", (JsonObject registration) =>
        {
            var serial = registration["serialNumber"]?.GetValue<string>();
            return string.IsNullOrEmpty(serial)
                ? ValidationError("SERIAL_REQUIRED", "serialNumber is required.")
                : Results.Ok(new { deviceId = state.Devices.GetOrAdd(serial, _ => Guid.NewGuid()) });
        });

        app.MapPost("api/ecm/public-keys", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            state.PublicKeys[request.Headers["X-WG-Device-Serial-Number"].ToString()] = await ReadFile(form.Files["Data"]);
            return Results.Ok();
        });

        app.MapGet("api/ecm/public-keys/el/encrypted", () =>
            Results.File(Zip(("elPublicKey.pem", state.ElPublicKeyPem)), "application/zip"));

        app.MapPost("api/ecm/recording-events", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var metadata = await ReadFile(form.Files["MetadataZip"]);
            if (!HashMatches(metadata, form["TransferHash"])) return ValidationError(HashMismatch, "Metadata hash mismatch.");

            var reid = request.Headers["X-WG-Reid"].ToString();
            var isNew = false;
            var recordingEvent = state.RecordingEvents.GetOrAdd(reid, _ =>
            {
                isNew = true;
                return new EcmRecordingEvent
                {
                    Reid = reid,
                    DeviceId = Guid.TryParse(request.Headers["X-WG-Device-Id"], out var deviceId) ? deviceId : Guid.Empty,
                    ExpectedAssets = CountAssets(metadata)
                };
            });
            return isNew ? Results.NoContent() : Results.Ok(new { idGuid = recordingEvent.Id, status = EventStatus(recordingEvent) });
        });

        app.MapPost("api/ecm/recording-events/{reid}/assets/upload-encrypted", async (string reid, HttpRequest request) =>
        {
            if (!state.RecordingEvents.TryGetValue(reid, out var recordingEvent)) return Results.NotFound();
            var form = await request.ReadFormAsync();
            if (!HashMatches(await ReadFile(form.Files["Data"]), form["TransferHash"])) return ValidationError(HashMismatch, "Asset hash mismatch.");

            var assetId = recordingEvent.Assets.GetOrAdd(int.Parse(request.Headers["FileIndex"].ToString()), _ => Guid.NewGuid());
            return Results.Ok(new { id = assetId, assetStatusType = "Complete" });
        });

        app.MapPut("api/ecm/recording-events/{reid}/complete", (string reid, bool? force) =>
        {
            if (!state.RecordingEvents.TryGetValue(reid, out var recordingEvent)) return Results.NotFound();
            if (!recordingEvent.IsComplete && force != true) return Results.NoContent();

            var status = new
            {
                reid, status = EventStatus(recordingEvent),
                assets = recordingEvent.Assets.OrderBy(a => a.Key).Select(a => new { fileIndex = a.Key, id = a.Value, status = "Complete" })
            };
            return Results.File(Zip(($"status_{reid.Replace(':', '_')}.json", JsonSerializer.Serialize(status))), "application/zip");
        });

        app.MapPost("api/ecm/state-captures", (CreateStateCapture create) =>
        {
            var existing = state.StateCaptures.Values.FirstOrDefault(c => c.DeviceId == create.DeviceId && c.FileName == create.FileName);
            var capture = existing ?? new EcmStateCapture { DeviceId = create.DeviceId, FileName = create.FileName };
            state.StateCaptures[capture.Id] = capture;
            return Results.Ok(new { id = capture.Id, status = capture.Uploaded ? "Complete" : "Pending" });
        });

        app.MapPost("api/ecm/state-captures/{id:guid}/upload", async (Guid id, HttpRequest request) =>
        {
            if (!state.StateCaptures.TryGetValue(id, out var capture)) return Results.NotFound();
            var form = await request.ReadFormAsync();
            if (!HashMatches(await ReadFile(form.Files["Data"]), form["TransferHash"])) return ValidationError(HashMismatch, "State capture hash mismatch.");

            capture.Uploaded = true;
            return Results.Ok(new { id, status = "Complete" });
        });

        app.MapGet("api/ecm/state-captures/{id:guid}/status", (Guid id, bool? force) =>
        {
            if (!state.StateCaptures.TryGetValue(id, out var capture)) return Results.NotFound();
            if (!capture.Uploaded && force != true) return Results.NoContent();

            var status = new { id, fileName = capture.FileName, status = capture.Uploaded ? "Complete" : "Missing" };
            return Results.File(Zip(($"status_state_capture_{capture.FileName}.json", JsonSerializer.Serialize(status))), "application/zip");
        });

        app.MapGet("api/ecm/configurations/{configurationId}/officers", (string configurationId) =>
            DataFile("officers", configurationId + ".zip"));

        app.MapGet("api/ecm/devices/{deviceId:guid}/configuration", (Guid deviceId) =>
        {
            var serial = state.DeviceSerial(deviceId);
            return serial == null ? Results.NotFound() : DataFile("configurations", serial + ".zip");
        });

        app.MapGet("api/ecm/devices/{deviceId:guid}/firmware/latest", (Guid deviceId) =>
        {
            var version = LatestFirmwareVersion();
            if (state.DeviceSerial(deviceId) == null || version == null) return Results.NotFound();
            return Results.Ok(new { firmwareId = FirmwareId(version), version, packageDataUrl = $"api/ecm/firmware/{version}/package-data" });
        });

        app.MapGet("api/ecm/firmware/{version}/package-data", (string version) =>
        {
            var package = FirmwarePath(version, ".crypt");
            if (!File.Exists(package)) return Results.NotFound();
            using var stream = File.OpenRead(package);
            return Results.Ok(new
            {
                fileName = Path.GetFileName(package),
                fileSize = stream.Length,
                checkSum = new { type = "sha256", value = Convert.ToHexString(SHA256.HashData(stream)) },
                getEncryptedFirmwarePackageUrl = $"api/ecm/firmware/{version}/package",
                getEncryptedFirmwareKeyUrl = $"api/ecm/firmware/{version}/key"
            });
        });

        app.MapGet("api/ecm/firmware/{version}/package", (string version) => DataFile("firmware", version + ".crypt"));
        app.MapGet("api/ecm/firmware/{version}/key", (string version) => DataFile("firmware", version + ".zip"));

        IResult DataFile(string folder, string name)
        {
            var path = Path.Combine(state.DataFolder, folder, Path.GetFileName(name));
            return File.Exists(path) ? Results.File(File.ReadAllBytes(path), "application/octet-stream") : Results.NoContent();
        }

        string FirmwarePath(string version, string extension) =>
            Path.Combine(state.DataFolder, "firmware", Path.GetFileName(version) + extension);

        string LatestFirmwareVersion()
        {
            var folder = Path.Combine(state.DataFolder, "firmware");
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.crypt").Select(Path.GetFileNameWithoutExtension).MaxBy(Version.Parse)
                : null;
        }
    }

    private static Guid FirmwareId(string version) => new(MD5.HashData(Encoding.UTF8.GetBytes(version)));

    private static string EventStatus(EcmRecordingEvent recordingEvent) => recordingEvent.IsComplete ? "Complete" : "Incomplete";

    /// <summary>
    /// The metadata zip holds the event's JSON, whose "assets" list names the files still to come.
    /// </summary>
    private static int CountAssets(byte[] metadataZip)
    {
        try
        {
            using var archive = new ZipArchive(new MemoryStream(metadataZip));
            using var entry = archive.Entries[0].Open();
            return JsonNode.Parse(entry)?["assets"]?.AsArray().Count ?? 0;
        }
        catch (Exception exception) when (exception is InvalidDataException or JsonException or ArgumentOutOfRangeException)
        {
            return 0;
        }
    }

    private static bool HashMatches(byte[] content, string transferHash) =>
        string.Equals(Convert.ToHexString(SHA256.HashData(content)), transferHash, StringComparison.OrdinalIgnoreCase);

    private static async Task<byte[]> ReadFile(IFormFile file)
    {
        using var memory = new MemoryStream();
        if (file != null) await file.CopyToAsync(memory);
        return memory.ToArray();
    }

    private static byte[] Zip(params (string Name, string Content)[] entries)
    {
        using var memory = new MemoryStream();
        using (var archive = new ZipArchive(memory, ZipArchiveMode.Create))
        {
            foreach (var (name, content) in entries)
            {
                using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                writer.Write(content);
            }
        }
        return memory.ToArray();
    }

    private static IResult ValidationError(string code, string message) =>
        Results.BadRequest(new { error = new { code, message, details = new[] { new { code, message } } } });
}
