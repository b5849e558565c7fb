// Stand-in for the Windows USB drives and WMI events the service watches: one folder per drive.
using System.Management;
using TransferService.Os.Windows;
using TransferService.Os.Windows.Wrappers;

namespace TransferServiceHost;

/// <summary>
/// A folder under the drives folder, standing for a USB drive: every property WMI would give
/// (drive name, device id, caption) is its path.
/// </summary>
public class DriveFolder(string path) : IManagementObject, IManagementBaseObject, IEventArrivedEventArgs
{
    public string GetPropertyValueAsString(string propertyName) => path;
    public ManagementBaseObject Object => null;
    public IManagementBaseObject EventInstance => this;
}

/// <summary>
/// Raises an event for each folder that appears (connected) or goes (disconnected) after Start.
/// </summary>
public class DriveFolderWatcher(string drivesFolder, bool connected) : IManagementEventWatcher
{
    private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(200);
    private CancellationTokenSource _cancellation;

    public event EventHandler<IEventArrivedEventArgs> EventArrived;

    public void Start()
    {
        _cancellation = new CancellationTokenSource();
        _ = WatchAsync(Folders(), _cancellation.Token);
    }

    public void Stop() => _cancellation?.Cancel();

    private async Task WatchAsync(HashSet<string> known, CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                await Task.Delay(PollInterval, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            var current = Folders();
            foreach (var folder in connected ? current.Except(known) : known.Except(current))
            {
                EventArrived?.Invoke(this, new DriveFolder(folder));
            }
            known = current;
        }
    }

    private HashSet<string> Folders() => Directory.GetDirectories(drivesFolder).ToHashSet();
}

/// <summary>
/// Answers the monitor's USB disk query with the folders there now, and its partition and logical
/// disk queries with the folder the query names.
/// </summary>
public class DriveFolderSearcherFactory(string drivesFolder) : IManagementObjectSearcherFactory
{
    private sealed class Searcher(IEnumerable<string> folders) : IManagementObjectSearcher
    {
        public List<IManagementObject> Get() => folders.Select(folder => (IManagementObject)new DriveFolder(folder)).ToList();
    }

    public IManagementObjectSearcher Create(string query)
    {
        return new Searcher(query.StartsWith("ASSOCIATORS OF", StringComparison.Ordinal)
            ? new[] { query.Split('\'')[1] }
            : Directory.GetDirectories(drivesFolder));
    }
}
