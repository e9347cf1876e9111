// Stand-in for the DeviceId.Windows and DeviceId.Windows.Wmi packages (not served): OnWindows and the three
// components LicenseService adds. On Windows they read the values from WMI; elsewhere the callback is not run,
// so nothing is added.
using System.Management;
using DeviceId.Components;

namespace DeviceId;

public static class WindowsDeviceIdBuilderExtensions
{
    public static DeviceIdBuilder OnWindows(this DeviceIdBuilder builder, Action<WindowsDeviceIdBuilder> windowsBuilder)
    {
        if (OperatingSystem.IsWindows()) windowsBuilder(new WindowsDeviceIdBuilder(builder));
        return builder;
    }
}

public sealed class WindowsDeviceIdBuilder(DeviceIdBuilder builder)
{
    public WindowsDeviceIdBuilder AddProcessorId() => AddWmi("ProcessorId", "Win32_Processor", "ProcessorId");

    public WindowsDeviceIdBuilder AddMotherboardSerialNumber() => AddWmi("MotherboardSerialNumber", "Win32_BaseBoard", "SerialNumber");

    /// <summary>Volume serial number of the drive Windows runs from.</summary>
    public WindowsDeviceIdBuilder AddSystemDriveSerialNumber() => AddWmi("SystemDriveSerialNumber", "Win32_LogicalDisk", "VolumeSerialNumber",
        $" WHERE DeviceID = '{Path.GetPathRoot(Environment.SystemDirectory)?.TrimEnd('\\')}'");

    private WindowsDeviceIdBuilder AddWmi(string name, string wmiClass, string property, string where = "")
    {
        builder.Components[name] = new DeviceIdComponent(() => Query(wmiClass, property, where));
        return this;
    }

    private static string Query(string wmiClass, string property, string where)
    {
        if (!OperatingSystem.IsWindows()) return string.Empty;
        using var searcher = new ManagementObjectSearcher($"SELECT {property} FROM {wmiClass}{where}");
        using var results = searcher.Get();
        return string.Join(",", results.Cast<ManagementBaseObject>().Select(o => o[property]?.ToString()?.Trim())
            .Where(v => !string.IsNullOrEmpty(v)).Order());
    }
}
