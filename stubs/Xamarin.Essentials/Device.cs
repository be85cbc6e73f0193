// Stand-in for Xamarin.Essentials (throws off a device): device and app facts from environment
// settings (IXVABEX_PLATFORM, IXVABEX_DEVICE_MODEL, IXVABEX_APP_PACKAGE, IXVABEX_APP_VERSION).
using System;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        internal static DevicePlatform FromName(string name)
        {
            if (string.Equals(name, Android._name, StringComparison.OrdinalIgnoreCase))
            {
                return Android;
            }
            if (string.Equals(name, iOS._name, StringComparison.OrdinalIgnoreCase))
            {
                return iOS;
            }
            return Unknown;
        }

        public bool Equals(DevicePlatform other) => string.Equals(_name ?? "Unknown", other._name ?? "Unknown");

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => (_name ?? "Unknown").GetHashCode();

        public override string ToString() => _name ?? "Unknown";

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Read from IXVABEX_PLATFORM, and iOS when it is unset. Xamarin.Essentials reports the
        /// platform the app actually runs on.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.FromName(Setting("IXVABEX_PLATFORM", "iOS"));

        public static string Model => Setting("IXVABEX_DEVICE_MODEL", "Console");

        /// <summary>
        /// This is always Unknown here, whereas Xamarin.Essentials reports the device maker.
        /// </summary>
        public static string Manufacturer => "Unknown";

        public static string VersionString => Environment.OSVersion.Version.ToString();

        internal static string Setting(string name, string defaultValue)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }

    public static class AppInfo
    {
        public static string PackageName => DeviceInfo.Setting("IXVABEX_APP_PACKAGE", "com.ixvabex.sports");

        public static string VersionString => DeviceInfo.Setting("IXVABEX_APP_VERSION", "1.0.0");

        public static string BuildString => "1";
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>
        /// Gives only None, when IXVABEX_NETWORK is "none" in any letter case, or Internet.
        /// Xamarin.Essentials reports the live connection state.
        /// </summary>
        public static NetworkAccess NetworkAccess =>
            string.Equals(Environment.GetEnvironmentVariable("IXVABEX_NETWORK"), "none", StringComparison.OrdinalIgnoreCase)
                ? NetworkAccess.None
                : NetworkAccess.Internet;
    }
}
