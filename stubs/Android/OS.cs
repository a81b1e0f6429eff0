// Stand-in for Mono.Android (Android.OS): bundles, the device's Android version, storage folders and battery.
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
    public class Bundle
    {
        internal Dictionary<string, object> Map { get; } = new Dictionary<string, object>();

        public void PutString(string key, string value) => Map[key] = value;

        public string GetString(string key) => Map.TryGetValue(key, out var value) ? value as string : null;

        public override string ToString() => "{" + string.Join(", ", Map.Select(p => p.Key + "=" + p.Value)) + "}";
    }

    public static class Build
    {
        /// <summary>
        /// SdkInt is fixed at P (28), unlike a real device, where it reports the Android version
        /// that is running.
        /// </summary>
        public static class VERSION
        {
            /// <summary>The device runs Android 9, the version the app targets.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public enum BuildVersionCodes
    {
        N = 24,
        P = 28
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string DirectoryPictures = "Pictures";

        /// <summary>&lt;device&gt;/sdcard, the device being the home folder.</summary>
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "sdcard"));
    }

    public class BatteryManager
    {
        public const string ExtraLevel = "level";
        public const string ExtraScale = "scale";
        public const string ExtraStatus = "status";
    }

    public enum BatteryStatus
    {
        Unknown = 1,
        Charging = 2,
        Discharging = 3,
        NotCharging = 4,
        Full = 5
    }
}
