// Stand-in for Mono.Android (Android.Content.PM): the package manager, reading the app's AndroidManifest.xml; the installed external apps.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        Signatures = 64
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public class Signature
    {
    }

    public class ResolveInfo
    {
    }

    public class PackageInfo
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public IList<Signature> Signatures { get; set; }
    }

    public class PackageManager
    {
        static readonly Signature appSignature = new Signature();
        static PackageInfo manifest;

        /// <summary>Activities of other apps on the device, as "package/.Class".</summary>
        static readonly List<string> InstalledActivities = new List<string> { "br.dratevik.norbebex/.ExternalCallActivity" };

        /// <summary>The app's own package, from AndroidManifest.xml beside the app.</summary>
        internal static PackageInfo Manifest => manifest ??= Read(XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")));

        static PackageInfo Read(XDocument xml)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var root = xml.Root;
            return new PackageInfo
            {
                PackageName = (string)root.Attribute("package"),
                VersionName = (string)root.Attribute(android + "versionName"),
                VersionCode = (int?)root.Attribute(android + "versionCode") ?? 0,
                Signatures = new[] { appSignature }
            };
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => Manifest;

        public PackageInfo GetPackageArchiveInfo(string archiveFilePath, PackageInfoFlags flags)
        {
            try
            {
                using (var zip = ZipFile.OpenRead(archiveFilePath))
                {
                    var entry = zip.GetEntry("AndroidManifest.xml");
                    return entry == null ? null : Read(XDocument.Load(entry.Open()));
                }
            }
            catch (InvalidDataException)
            {
                return null;
            }
        }

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            var found = new List<ResolveInfo>();
            if (intent.Component != null && InstalledActivities.Contains(intent.Component.FlattenToShortString()))
                found.Add(new ResolveInfo());
            return found;
        }
    }
}
