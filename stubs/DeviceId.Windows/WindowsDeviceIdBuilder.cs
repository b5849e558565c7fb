// Stand-in for the DeviceId.Windows package, which no registry here serves: only the members that
// the registration CLI calls. On Windows they add the machine GUID and the Windows device id read
// from the registry; elsewhere OnWindows adds nothing.
using DeviceId.Components;
using Microsoft.Win32;

namespace DeviceId;

public static class WindowsDeviceIdBuilderExtensions
{
    public static DeviceIdBuilder OnWindows(this DeviceIdBuilder builder, Action<WindowsDeviceIdBuilder> windowsBuilderConfiguration)
    {
        if (OperatingSystem.IsWindows())
        {
            windowsBuilderConfiguration(new WindowsDeviceIdBuilder(builder));
        }

        return builder;
    }
}

public class WindowsDeviceIdBuilder
{
    private readonly DeviceIdBuilder _baseBuilder;

    public WindowsDeviceIdBuilder(DeviceIdBuilder baseBuilder)
    {
        _baseBuilder = baseBuilder;
    }

    public WindowsDeviceIdBuilder AddMachineGuid() =>
        AddRegistryValue("MachineGuid", @"SOFTWARE\Microsoft\Cryptography", "MachineGuid");

    public WindowsDeviceIdBuilder AddWindowsDeviceId() =>
        AddRegistryValue("WindowsDeviceId", @"SOFTWARE\Microsoft\SQMClient", "MachineId");

    private WindowsDeviceIdBuilder AddRegistryValue(string componentName, string keyName, string valueName)
    {
        _baseBuilder.AddComponent(componentName, new DeviceIdComponent(() =>
        {
            using var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(keyName);
            return key?.GetValue(valueName)?.ToString();
        }));
        return this;
    }
}
