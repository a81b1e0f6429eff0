// Stand-in for Mono.Android (Android.Content.PM): the package manager, reading the app's AndroidManifest.xml and the
// certificate it was signed with (signing-certificate.pem beside it); package files; the installed external apps.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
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

    /// <summary>A signing certificate (its DER bytes); two are equal when the bytes are.</summary>
    public class Signature
    {
        readonly byte[] certificate;

        public Signature(byte[] certificate)
        {
            this.certificate = certificate;
        }

        public override bool Equals(object obj) => obj is Signature other && certificate.SequenceEqual(other.certificate);

        public override int GetHashCode() => certificate.Length;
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
        static PackageInfo manifest;

        /// <summary>Activities of other apps on the device, as "package/.Class".</summary>
        static readonly List<string> InstalledActivities = new List<string> { "br.dratevik.norbebex/.ExternalCallActivity" };

        /// <summary>The app's own package, from AndroidManifest.xml beside the app.</summary>
        internal static PackageInfo Manifest => manifest ??= Read(XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")),
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "signing-certificate.pem")));

        /// <summary>The package of a manifest, signed with the certificate (PEM text) when there is one.</summary>
        static PackageInfo Read(XDocument xml, string certificate)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var root = xml.Root;
            return new PackageInfo
            {
                PackageName = (string)root.Attribute("package"),
                VersionName = (string)root.Attribute(android + "versionName"),
                VersionCode = (int?)root.Attribute(android + "versionCode") ?? 0,
                Signatures = certificate == null ? new Signature[0] : new[] { new Signature(X509Certificate2.CreateFromPem(certificate).RawData) }
            };
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => Manifest;

        /// <summary>A package file is a zip holding AndroidManifest.xml and its signer's certificate, META-INF/CERT.pem.</summary>
        public PackageInfo GetPackageArchiveInfo(string archiveFilePath, PackageInfoFlags flags)
        {
            try
            {
                using (var zip = ZipFile.OpenRead(archiveFilePath))
                {
                    var entry = zip.GetEntry("AndroidManifest.xml");
                    var certificate = zip.GetEntry("META-INF/CERT.pem");
                    return entry == null ? null : Read(XDocument.Load(entry.Open()), certificate == null ? null : new StreamReader(certificate.Open()).ReadToEnd());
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
