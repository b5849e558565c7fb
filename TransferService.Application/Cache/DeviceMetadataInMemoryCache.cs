/*
 * Keeps a process-wide map from device serial number to device Guid, which callers fill, read and
 * empty through static methods.
 */
using System;
using System.Collections.Generic;

namespace TransferService.Application.Cache;

/// <summary>
/// Cache Device's metadata received from web services during process execution
/// </summary>
public static class DeviceMetadataInMemoryCache
{
    private static readonly Dictionary<string, Guid> Data = new();

    public static bool TryGetDeviceId(string deviceSerialNumber, out Guid deviceId) =>
        Data.TryGetValue(deviceSerialNumber, out deviceId);

    /// <summary>
    /// A repeated serial number returns false and keeps the first Guid.
    /// </summary>
    public static bool TryAddDeviceId(string deviceSerialNumber, Guid deviceId) =>
        Data.TryAdd(deviceSerialNumber, deviceId);

    public static void Clear()
    {
        Data.Clear();
    }
}
