/*
 * Reports USB drive letters through the DriveConnected and DriveDisconnected events. Start first
 * walks WMI from USB disk drives to partitions to logical disks, raising DriveConnected for each
 * drive already present. It then subscribes to two volume-change watchers and starts them. Each
 * arrival or removal event is read for its drive name, logged, and re-raised as a UsbDriveInfo.
 * Stop detaches the handlers and stops both watchers.
 */
using Microsoft.Extensions.Logging;
using System;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Models.Entities;
using TransferService.Os.Windows.Wrappers;
using System.Management;

namespace TransferService.Os.Windows
{
    public class UsbDriveMonitor : IUsbDriveMonitor
    {
        /// <summary>
        /// In Win32_VolumeChangeEvent, EventType 2 is a volume arriving and 3 (next line) is a
        /// volume being removed.
        /// </summary>
        private const string ConnectedEventQuery = @"SELECT * FROM Win32_VolumeChangeEvent WHERE EventType = 2";
        private const string DisconnectedEventQuery = @"SELECT * FROM Win32_VolumeChangeEvent WHERE EventType = 3";
        /// <summary>
        /// Only Caption and DeviceID are fetched; DeviceID fills the partition query below.
        /// </summary>
        private const string UsbDriveQuery = @"SELECT Caption, DeviceID FROM Win32_DiskDrive WHERE InterfaceType='USB'";
        /// <summary>
        /// Doubled braces are string.Format escapes that leave literal braces for the ASSOCIATORS
        /// OF syntax, so a DeviceID of X yields ASSOCIATORS OF {Win32_DiskDrive.DeviceID='X'} WHERE
        /// AssocClass = Win32_DiskDriveToDiskPartition.
        /// </summary>
        private const string PartitionQueryTemplate = @"ASSOCIATORS OF {{Win32_DiskDrive.DeviceID='{0}'}} WHERE AssocClass = Win32_DiskDriveToDiskPartition";
        /// <summary>
        /// Maps one partition's DeviceID to its logical disks, whose Caption is the drive letter
        /// reported in the events.
        /// </summary>
        private const string DiskQueryTemplate = @"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{0}'}} WHERE AssocClass = Win32_LogicalDiskToPartition";

        private readonly ILogger<UsbDriveMonitor> _logger;
        private readonly IManagementEventWatcher _connectedEventWatcher;
        private readonly IManagementEventWatcher _disconnectedEventWatcher;
        private readonly IManagementObjectSearcherFactory _managementObjectSearcherFactory;
        private readonly ICertificateDateValidationService _certificateDateValidation;

        public event EventHandler<UsbDriveInfo>? DriveConnected;

        public event EventHandler<UsbDriveInfo>? DriveDisconnected;

        /// <summary>
        /// Any watcher or factory left null is replaced by a real WMI-backed one built from the
        /// event queries above; only a null logger throws.
        /// </summary>
        public UsbDriveMonitor(ILogger<UsbDriveMonitor> logger,
                               ICertificateDateValidationService certificateDateValidation,
                               IManagementEventWatcher? connectedWatcher = null,
                               IManagementEventWatcher? disconnectedWatcher = null,
                               IManagementObjectSearcherFactory? managementObjectSearcherFactory = null)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _connectedEventWatcher = connectedWatcher ?? new ManagementEventWatcherWrapper(new ManagementEventWatcher(new WqlEventQuery(ConnectedEventQuery)));
            _disconnectedEventWatcher = disconnectedWatcher ?? new ManagementEventWatcherWrapper(new ManagementEventWatcher(new WqlEventQuery(DisconnectedEventQuery)));
            _managementObjectSearcherFactory = managementObjectSearcherFactory ?? new ManagementObjectSearcherFactory();
            _certificateDateValidation = certificateDateValidation;
        }

        #region Public methods

        /// <summary>
        /// Start watching for usb connect and disconnect events.
        /// </summary>
        public void Start()
        {
            // Discovery runs before the watchers start and raises DriveConnected synchronously on
            // the caller's thread, so subscribers must be attached before Start.
            DiscoverConnectedUsbDisks();

            _logger.LogInformation("Starting USB Drive monitoring...");

            // The handlers are attached before the watchers start, so no event reaches a watcher
            // with no subscriber.
            _connectedEventWatcher.EventArrived += HandleConnectedEvent;
            _disconnectedEventWatcher.EventArrived += HandleDisconnectedEvent;

            _connectedEventWatcher.Start();
            _disconnectedEventWatcher.Start();
        }

        /// <summary>
        /// Stop watching for usb connect and disconnect events.
        /// </summary>
        public void Stop()
        {
            _logger.LogInformation("Stopping USB Drive monitoring...");

            // Detaching first means an event delivered while the watchers shut down is no longer
            // forwarded.
            _connectedEventWatcher.EventArrived -= HandleConnectedEvent;
            _disconnectedEventWatcher.EventArrived -= HandleDisconnectedEvent;

            _connectedEventWatcher?.Stop();
            _disconnectedEventWatcher?.Stop();
        }

        #endregion Public methods

        #region Events

        /// <summary>
        /// Only connected drives pass connected: true, which puts a reference to this monitor into
        /// the UsbDriveInfo.
        /// </summary>
        private void HandleConnectedEvent(object? sender, IEventArrivedEventArgs e)

               => TryHandleEventArrivedEvent(DriveConnected, e, connected: true);

        private void HandleDisconnectedEvent(object? sender, IEventArrivedEventArgs e)
        => TryHandleEventArrivedEvent(DriveDisconnected, e);

        /// <summary>
        /// Runs on the thread the watcher raises events on; the catch keeps a failed property read
        /// or a throwing subscriber from escaping into that thread.
        /// </summary>
        private void TryHandleEventArrivedEvent(EventHandler<UsbDriveInfo>? eventToRaise, IEventArrivedEventArgs eventArrived, bool connected = false)
        {
            try
            {
                // DriveName holds the volume's drive name, such as E:.
                var driveLetter = eventArrived.EventInstance.GetPropertyValueAsString("DriveName");
                _certificateDateValidation.OnPlugOutUsb();
                _logger.LogInformation("Drive {letter} {description}.", driveLetter, connected ? "connected" : "disconnected");
                eventToRaise?.Invoke(this, connected ? new UsbDriveInfo(driveLetter, this) :
                                                       new UsbDriveInfo(driveLetter));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unexpected error occurred during handling ManagementEventWathcer.EventArrived event.");
            }
        }

        /// <summary>
        /// Searches for USB Drives that are already connected and raises appropriate events
        /// </summary>
        private void DiscoverConnectedUsbDisks()
        {
            // Counts logical disks across all USB drives; it stays zero when drives have no
            // lettered partitions as well as when none are attached.
            var count = 0;

            _logger.LogInformation("Discovering connected USB drives...");

            try
            {
                // The searcher variable is reassigned inside the loop, but the outer foreach
                // already holds the list that Get returned, so the iteration is not disturbed.
                var searcher = _managementObjectSearcherFactory.Create(UsbDriveQuery);

                // One drive with two lettered partitions raises two DriveConnected events, one for
                // each logical disk.
                foreach (var queryObj in searcher.Get())
                {
                    var partitionQuery = string.Format(PartitionQueryTemplate, queryObj.GetPropertyValueAsString("DeviceID"));

                    searcher = _managementObjectSearcherFactory.Create(partitionQuery);

                    foreach (var partition in searcher.Get())
                    {
                        var logDiskQuery = string.Format(DiskQueryTemplate, partition.GetPropertyValueAsString("DeviceID"));
                        var logicalDiskSearcher = _managementObjectSearcherFactory.Create(logDiskQuery);

                        foreach (var disk in logicalDiskSearcher.Get())
                        {
                            var caption = disk.GetPropertyValueAsString("Caption");

                            _logger.LogInformation("Drive {caption} connected.", caption);

                            // Unlike a live arrival, this UsbDriveInfo carries only the caption
                            // and no monitor reference.
                            DriveConnected?.Invoke(this, new UsbDriveInfo(caption));

                            count++;
                        }
                    }
                }

                if (count == 0)
                {
                    _logger.LogInformation("There is no USB drive connected to the PC at the moment.");
                }
            }
            catch (Exception e)
            {
                // An error stops the rest of the discovery, but drives already reported stay
                // reported and Start still starts the watchers.
                _logger.LogError(e, "An error occurred during discovering already connected USB drives.");
            }
        }

        #endregion Events
    }
}
