// Stand-in for the Xam.Plugin.DeviceInfo package (not served here): what the app reads about the phone and its own build.
using System;
using System.Reflection;

namespace Plugin.DeviceInfo
{
    public enum Platform { Unknown, Android, iOS, WindowsPhone, Windows, Tizen, macOS, tvOS, watchOS, GTK }

    public class DeviceInfoImplementation
    {
        // The phone (the platform head) sets these at start; the app build defaults to the app assembly's version.
        public string Model { get; set; } = "Phone";
        public string Version { get; set; } = Environment.OSVersion.Version.ToString();
        public Platform Platform { get; set; } = Platform.Android;
        public string AppVersion { get; set; } = (Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0)).ToString(3);
        public string AppBuild { get; set; } = (Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0)).Revision.ToString("000");
    }

    public static class CrossDeviceInfo
    {
        public static DeviceInfoImplementation Current { get; } = new DeviceInfoImplementation();
    }
}
