/*
 * Keeps the live transfer state that the UI reads: a process status with per-file progress and
 * speed, the recording events and state captures waiting for upload, and certificate details.
 * Transfer code calls the Start... methods to switch the process type and entity kind, then
 * reports file progress and completions, which update percentages and the USB drive's remaining
 * size. Each process-type change is passed to the speed calculator, whose upload-speed event
 * writes back into the status. GetSerializedAppStatus turns the whole state into one JSON string
 * under the same lock that guards the per-file list.
 */
using System.Text.Json;
using Common.Contracts;
using Common.Serialization;
using TransferService.Application.Configuration;
using TransferService.Application.Interfaces.Presentation.Status;
using TransferService.Application.Models.TransferableEntities.StateCaptures;
using TransferService.Application.Models.TransferableEntities.RecordingEvents;

namespace TransferService.Presentation;

public class StatusTracker : IStatusTracker, IUiStatusProvider
{
    /// <summary>
    /// Soft cap for the event and state-capture history. Entries past it are trimmed only when they
    /// are not Pending, so a list can still grow beyond it.
    /// </summary>
    private const int HistoryLimit = 1000;
    private readonly ITransferSpeedCalculator _speedCalculator;
    private readonly UiObjectJsonSerializerOptions _uiObjectJsonSerializerOptions;
    /// <summary>
    /// Guards CurrentFiles and the completion counter between the progress-reporting methods and
    /// serialization; the plain property setters and Start... methods don't take it.
    /// </summary>
    private readonly object _lockObject;
    private readonly CertificateExpirationDateNotificationConfiguration _certificateExpirationDateNotificationConfiguration;
    /// <summary>
    /// Count of finished files that feeds ProgressPercentage; every Start... method that resets
    /// progress also zeroes it.
    /// </summary>
    private int _completed;
    private Application.Models.Entities.UsbDriveInfo _currentUsbDrive;

    /// <summary>
    /// The initializer runs before the constructor body, so ResetCertificateStatus can already read
    /// IsUsbPluggedIn from this instance during construction.
    /// </summary>
    public CertificateStatus Certificate { get; private set; } = new CertificateStatus();

    public StatusTracker(ITransferSpeedCalculator speedCalculator, CertificateExpirationDateNotificationConfiguration certificateExpirationDateNotificationConfiguration, UiObjectJsonSerializerOptions serializerOptions = null)
    {
        _speedCalculator = speedCalculator ?? throw new ArgumentException("speedCalculator");
        _uiObjectJsonSerializerOptions = serializerOptions ?? new UiObjectJsonSerializerOptions();
        _lockObject = new object();

        // Subscribed before ResetEverything creates Status, which is why HandleUploadSpeedChanged
        // checks Status for null.
        _speedCalculator.UploadSpeedChanged += HandleUploadSpeedChanged;
        this._certificateExpirationDateNotificationConfiguration = certificateExpirationDateNotificationConfiguration;
        this.ResetEverything();
    }

    /// <summary>
    /// Null until SetEventList first gets a non-empty sequence.
    /// </summary>
    public List<EventStatus> Events { get; private set; }

    /// <summary>
    /// Null until SetStateCaptureList first gets a non-empty sequence.
    /// </summary>
    public List<StateCaptureStatus> StateCaptures { get; private set; }

    public ProcessStatus Status { get; private set; }

    public DateTime? CertificateExpirationDate
    {
        get => Certificate.ExpirationDate;
        set => Certificate.ExpirationDate = value;
    }

    public bool IsUsbPluggedIn
    {
        get => Certificate.IsUsbPluggedIn;
        set => Certificate.IsUsbPluggedIn = value;
    }

    public int TotalEntities
    {
        get => Status.TotalEntities;
        set => Status.TotalEntities = value;
    }

    public int CurrentEntity
    {
        get => Status.CurrentEntity;
        set => Status.CurrentEntity = value;
    }

    public int TotalFiles
    {
        get => Status.TotalFiles;
        set => Status.TotalFiles = value;
    }

    public int TotalDevices
    {
        get => Status.TotalDevices;
        set => Status.TotalDevices = value;
    }

    public Application.Models.Entities.UsbDriveInfo CurrentUsbDrive
    {
        get => _currentUsbDrive;
        set
        {
            _currentUsbDrive = value;
            // Removes every colon from the drive root, so "E:" is shown as "E".
            Status.DriveLetter = _currentUsbDrive.DriveRoot.Replace(":", string.Empty);
            // TotalTransferSize must hold a value here. The remaining size is copied once now and
            // then refreshed by CompleteFileTransfer.
            Status.TransferSizeKb = _currentUsbDrive.TotalTransferSize.Value;
            Status.RemainingTransferSizeKb = _currentUsbDrive.RemainingTransferSize;
        }
    }

    public void ResetEverything()
    {
        this.ResetProcessStatus();
        this.ResetCertificateStatus();

        // ResetProcessStatus carries the remaining size over, so a full reset has to zero it
        // explicitly afterwards.
        Status.RemainingTransferSizeKb = 0;
    }

    /// <summary>
    /// Builds a fresh status but keeps the server connection state and remaining transfer size. On
    /// the first call Status is null, so both fall back to 0 and the enum default.
    /// </summary>
    public void ResetProcessStatus()
    {
        var previousRemainingTransferSizeKb = Status?.RemainingTransferSizeKb ?? 0;
        var previousServerState = Status?.Server ?? default;

        // Every other field, including the process type, totals and progress, takes the
        // ProcessStatus defaults.
        this.Status = new ProcessStatus
        {
            Server = previousServerState,
            CurrentFiles = new List<FileStatus>(),
            RemainingTransferSizeKb = previousRemainingTransferSizeKb,
            UploadSpeed = 0.00M
        };
        _completed = 0;
    }

    public void StartEventUpload()
    {
        this.SetProcessType(ProcessType.Upload);
        Status.EntityType = EntityType.RecordingEvent;
    }

    public void StartEventStatusFileRetrieval(int totalFiles, int currentNumber)
    {
        this.StartStatusFileRetrieval(totalFiles, currentNumber, EntityType.RecordingEventStatus);
    }

    public void RefreshStatusDownloadProgress(int retryCount, int finishedAttempt)
    {
        // With retryCount 0 the progress is left as it is. Example: 2 of 4 attempts gives 50.
        if (retryCount > 0 && finishedAttempt <= retryCount)
        {
            // Integer division truncates: 1 of 3 finished attempts gives 33, not 33.33.
            Status.ProgressPercentage = (finishedAttempt * 100) / (retryCount);
        }
    }

    /// <summary>
    /// Unlike StartEventUpload, also clears the entity total, progress, file list and completion
    /// counter so the next event starts from zero.
    /// </summary>
    public void StartNextEvent()
    {
        this.SetProcessType(ProcessType.Upload);
        Status.EntityType = EntityType.RecordingEvent;
        Status.TotalEntities = 0;
        Status.ProgressPercentage = 0;
        Status.CurrentFiles = new List<FileStatus>();
        _completed = 0;
    }

    /// <summary>
    /// Firmware downloads have no USB drive, so the drive letter and sizes are cleared and the
    /// entity total is the number of firmware files.
    /// </summary>
    public void StartFirmwareDownload(int fileAmount)
    {
        this.Status.DriveLetter = string.Empty;
        this.SetProcessType(ProcessType.SeamlessUpgrade);
        Status.EntityType = EntityType.Firmware;
        Status.ProgressPercentage = 0;
        Status.TransferSizeKb = 0;
        Status.RemainingTransferSizeKb = 0;
        Status.TotalEntities = fileAmount;
        Status.CurrentFiles = new List<FileStatus>();
        _completed = 0;
    }

    /// <summary>
    /// Only the process type changes; progress and totals stay as they were.
    /// </summary>
    public void CompleteFirmwareDownload()
    {
        this.SetProcessType(ProcessType.Idle);
    }

    public void UpsertFileTransfer(int number, int progress, long latestBytesTransferred, DateTime timestamp)
    {
        lock (_lockObject)
        {
            // Files are keyed by Number; an unknown number adds a new entry with the given
            // progress.
            var file = Status.CurrentFiles.FirstOrDefault(f => f.Number == number);
            if (file == null)
            {
                Status.CurrentFiles.Add(new FileStatus
                {
                    Number = number,
                    UploadProgressPercentage = progress
                });
            }
            else
            {
                file.UploadProgressPercentage = progress;
            }

            // Queued for the speed calculator, whose loop later raises the speed that
            // HandleUploadSpeedChanged stores.
            _speedCalculator.ReportProgress(latestBytesTransferred, timestamp);
        }
    }

    public void AssignProgressBar(int progress)
    {
        Status.ProgressPercentage = progress;
    }

    public void CompleteFileTransfer(int number, decimal kiloBytesTransferred)
    {
        lock (_lockObject)
        {
            var file = Status.CurrentFiles.FirstOrDefault(f => f.Number == number);
            if (file != null)
            {
                // Requires CurrentUsbDrive to be set; the drive derives the remaining size from
                // the added kilobytes.
                _currentUsbDrive.AlreadyTransferred += kiloBytesTransferred;
                Status.RemainingTransferSizeKb = _currentUsbDrive.RemainingTransferSize;

                Status.CurrentFiles.Remove(file);
            }

            // Runs even when the number isn't tracked, so the completion count still advances by
            // one.
            CalculateCompletionProgress();
        }
    }

    /// <summary>
    /// The argument is matched against Number. Sizes and progress are left untouched.
    /// </summary>
    public void RemoveFileTransfer(int index)
    {
        lock (_lockObject)
        {
            var file = Status.CurrentFiles.FirstOrDefault(f => f.Number == index);
            if (file != null)
            {
                Status.CurrentFiles.Remove(file);
            }
        }
    }

    public void SetCompletedAssets(int assetsCompleted)
    {
        lock (_lockObject)
        {
            _completed = assetsCompleted;
            // CalculateCompletionProgress increments the counter itself: with 2 passed and
            // TotalFiles 4 the counter becomes 3 and progress 75.
            CalculateCompletionProgress();
        }
    }

    public void ServerConnected()
    {
        Status.Server = ServerState.Connected;
    }

    public void ServerOffline()
    {
        Status.Server = ServerState.Offline;
    }

    public void SetEventList(IEnumerable<RecordingEvent> recordingEvents)
    {
        if (recordingEvents == null || !recordingEvents.Any())
        {
            // Nothing to do
            return;
        }

        // Merges into an existing list by Reid. Inserting each new event at index 0 reverses input
        // order: new A then B yields B, A at the top.
        if (Events is { Count: > 0 })
        {
            // There already are elements, update the list accordingly
            foreach (var recEvent in recordingEvents)
            {
                var found = Events.FirstOrDefault(e => e.Reid == recEvent.Reid);
                if (found != null)
                {
                    // The size is refreshed only for events already uploaded, or still uploading
                    // without a known size.
                    if (found.Status == UploadStatus.Uploaded ||
                        (found.Status == UploadStatus.Uploading && found.SizeInKiloBytes == 0))
                    {
                        found.SizeInKiloBytes = recEvent.SizeInKiloBytes;
                    }

                    // Every re-sent event goes back to Pending, including ones already uploaded.
                    found.Status = UploadStatus.Pending;
                }
                else
                {
                    // We want to add to the top!!!
                    Events.Insert(0, new EventStatus
                    {
                        DeviceSerial = recEvent.DeviceSerial,
                        Reid = recEvent.Reid,
                        SizeInKiloBytes = recEvent.SizeInKiloBytes,
                        Status = UploadStatus.Pending,
                    });
                }
            }

            // Walks backwards from the end so removals don't shift the indexes still to be
            // visited; Pending entries past the limit stay.
            if (Events.Count > HistoryLimit)
            {
                // Remove non-pending Events beyond the history limit
                for (var i = this.Events.Count - 1; i >= HistoryLimit; i--)
                {
                    var ev = Events[i];
                    if (ev.Status != UploadStatus.Pending)
                    {
                        Events.Remove(ev);
                    }
                }
            }
        }
        else
        {
            // The first fill keeps the input order, unlike later merges which prepend.
            Events = recordingEvents.Select(re => new EventStatus
            {
                DeviceSerial = re.DeviceSerial,
                Reid = re.Reid,
                SizeInKiloBytes = re.SizeInKiloBytes,
                Status = UploadStatus.Pending

            }).ToList();
        }
    }

    public void UpdateEventList(string reid, Application.Enumerations.UploadStatus status)
    {
        var found = Events.Find(e => e.Reid == reid);
        if (found != null)
        {
            // Maps the application enum to the contract enum by name; any unlisted value falls
            // back to Pending.
            found.Status = status switch
            {
                Application.Enumerations.UploadStatus.Pending => UploadStatus.Pending,
                Application.Enumerations.UploadStatus.Uploading => UploadStatus.Uploading,
                Application.Enumerations.UploadStatus.Uploaded => UploadStatus.Uploaded,
                Application.Enumerations.UploadStatus.Error => UploadStatus.Error,
                Application.Enumerations.UploadStatus.Suspended => UploadStatus.Suspended,
                Application.Enumerations.UploadStatus.Aborted => UploadStatus.Aborted,
                _ => UploadStatus.Pending
            };
        }
    }

    public string GetSerializedAppStatus()
    {
        lock (_lockObject)
        {
            // let's send the full history of file transfers
            var appStatus = new AppStatus
            {
                ProcessStatus = Status,
                EventList = Events,
                StateCaptureList = StateCaptures,
                CertificateStatus = Certificate,
            };
            // The lock keeps the file list from changing while the serializer enumerates it.
            // Events and StateCaptures may still be null at this point.
            return JsonSerializer.Serialize(appStatus, this._uiObjectJsonSerializerOptions.CurrentSetup);
        }
    }

    public void StartTransferSpeedLoop(CancellationToken cancellationToken)
    {
        // The calculator loop runs until the token is cancelled; this call returns once that loop
        // first awaits.
        this._speedCalculator.Start(cancellationToken);
    }

    public void SetStateCaptureList(IEnumerable<StateCapture> stateCaptures)
    {
        if (stateCaptures == null || !stateCaptures.Any()) return;

        if (StateCaptures is { Count: > 0 })
        {
            foreach (var stateCapture in stateCaptures)
            {
                // Matched by file name; only the first match is updated.
                var found = StateCaptures.FirstOrDefault(s => s.FileName == stateCapture.FileDescriptor.Name);
                if (found != null)
                {
                    // Unlike events, an uploaded capture keeps its Uploaded status and its size is
                    // never refreshed.
                    if (found.Status != UploadStatus.Uploaded)
                    {
                        found.Status = UploadStatus.Pending;
                    }
                }
                else
                {
                    StateCaptures.Insert(0, new StateCaptureStatus
                    {
                        DeviceSerial = stateCapture.DeviceSerial,
                        FileName = stateCapture.FileDescriptor.Name,
                        SizeInKiloBytes = stateCapture.SizeInKiloBytes,
                        Status = UploadStatus.Pending,
                    });
                }
            }

            if (StateCaptures.Count > HistoryLimit)
            {
                // Remove non-pending StateCaptures beyond the history limit
                for (var i = this.StateCaptures.Count - 1; i >= HistoryLimit; i--)
                {
                    var captureStatus = StateCaptures[i];
                    if (captureStatus.Status != UploadStatus.Pending)
                    {
                        StateCaptures.Remove(captureStatus);
                    }
                }
            }
        }
        else
        {
            // FileDescriptor is null-checked here but not in the merge branch above.
            StateCaptures = stateCaptures.Select(sc => new StateCaptureStatus
            {
                DeviceSerial = sc.DeviceSerial,
                FileName = sc.FileDescriptor?.Name,
                SizeInKiloBytes = sc.SizeInKiloBytes,
                Status = UploadStatus.Pending,
            }).ToList();
        }
    }

    public void StartStateCaptureUpload()
    {
        this.SetProcessType(ProcessType.Upload);
        Status.EntityType = EntityType.StateCapture;
    }

    public void StartNextStateCapture()
    {
        this.SetProcessType(ProcessType.Upload);
        Status.EntityType = EntityType.StateCapture;
        // Clears TotalFiles, whereas StartNextEvent clears TotalEntities.
        Status.TotalFiles = 0;
        Status.ProgressPercentage = 0;
        Status.CurrentFiles = new List<FileStatus>();
        _completed = 0;
    }

    public void UpdateStateCaptureList(string fileName, Application.Enumerations.UploadStatus status)
    {
        var found = StateCaptures.Find(e => e.FileName == fileName);
        if (found != null)
        {
            // Same name-by-name mapping as UpdateEventList, with Pending for unlisted values.
            found.Status = status switch
            {
                Application.Enumerations.UploadStatus.Pending => UploadStatus.Pending,
                Application.Enumerations.UploadStatus.Uploading => UploadStatus.Uploading,
                Application.Enumerations.UploadStatus.Uploaded => UploadStatus.Uploaded,
                Application.Enumerations.UploadStatus.Error => UploadStatus.Error,
                Application.Enumerations.UploadStatus.Suspended => UploadStatus.Suspended,
                Application.Enumerations.UploadStatus.Aborted => UploadStatus.Aborted,
                _ => UploadStatus.Pending
            };
        }
    }

    public void ResetCertificateStatus()
    {
        // Keeps only the USB flag; the expiration date is cleared and warning days are reloaded
        // from configuration, 0 each when none was given.
        this.Certificate = new CertificateStatus
        {
            ExpirationDate = null,
            IsUsbPluggedIn = Certificate.IsUsbPluggedIn,
            TrayDaysToWarning = _certificateExpirationDateNotificationConfiguration?.TrayDaysToWarning ?? 0,
            UiLabelDaysToWarning = _certificateExpirationDateNotificationConfiguration?.UiLabelDaysToWarning ?? 0,
            MessageBoxDaysToWarning = _certificateExpirationDateNotificationConfiguration?.MessageBoxDaysToWarning ?? 0,
        };
    }

    public void StartStateCaptureStatusFileRetrieval(int totalFiles, int currentNumber)
    {
        this.StartStatusFileRetrieval(totalFiles, currentNumber, EntityType.StateCaptureStatus);
    }

    private void CalculateCompletionProgress()
    {
        // Skips when TotalFiles is 0, avoiding division by zero, and stops once the counter
        // reaches TotalFiles. Example: TotalFiles 4, counter 1 becomes 2, giving 50.
        if (_completed >= 0 && _completed < Status.TotalFiles)
        {
            Status.ProgressPercentage = ++_completed * 100 / Status.TotalFiles;
        }
    }

    /// <summary>
    /// Uses totalFiles for both the entity total and the file total.
    /// </summary>
    private void StartStatusFileRetrieval(int totalFiles, int currentNumber, EntityType entityType)
    {
        this.SetProcessType(ProcessType.Download);
        Status.EntityType = entityType;
        Status.TotalEntities = totalFiles;
        Status.CurrentEntity = currentNumber;
        Status.TotalFiles = totalFiles;
        Status.ProgressPercentage = 0;
    }

    private void HandleUploadSpeedChanged(object sender, decimal speed)
    {
        if (this.Status != null)
        {
            this.Status.UploadSpeed = speed;
        }
    }

    /// <summary>
    /// The calculator clears its samples and synchronously reports speed 0, which the handler
    /// writes into UploadSpeed.
    /// </summary>
    private void SetProcessType(ProcessType processType)
    {
        this.Status.ProcessType = processType;
        this._speedCalculator.SetProcessType(processType);
    }
}
