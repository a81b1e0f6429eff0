// Stand-in for Mono.Android (Android.Content, Android.Content.Res): the context of the app on the device folder, intents, file-backed shared preferences, raw resources;
// and for AndroidX.Core's FileProvider: content URIs for the app's files from the provider declared in its manifest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";

        static readonly PackageManager packageManager = new PackageManager();

        public PackageManager PackageManager => packageManager;
        public string PackageName => PackageManager.Manifest.PackageName;
        public Res.Resources Resources { get; } = new Res.Resources();

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        public Java.IO.File GetExternalFilesDir(string type)
        {
            var path = Path.Combine(OS.Environment.ExternalStorageDirectory.Path, "Android", "data", PackageName, "files", type ?? "");
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case ConnectivityService: return new Net.ConnectivityManager();
                case InputMethodService: return new Views.InputMethods.InputMethodManager();
                case NotificationService: return new NotificationManager();
                default: return null;
            }
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            // Unlike Android, which registers the receiver and returns the current sticky battery
            // intent, this stub never registers the receiver, returns null for any action but
            // battery-changed, and always reports a full battery at level 100 of 100.
            if (filter.Action != Intent.ActionBatteryChanged)
                return null;
            var battery = new Intent(Intent.ActionBatteryChanged);
            battery.Extras.Map[BatteryManager.ExtraStatus] = (int)BatteryStatus.Full;
            battery.Extras.Map[BatteryManager.ExtraLevel] = 100;
            battery.Extras.Map[BatteryManager.ExtraScale] = 100;
            return battery;
        }

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        /// <summary>
        /// Android throws ActivityNotFoundException when no activity matches an intent and opens
        /// the package installer for install-package intents; this stub only writes those intents
        /// to the console.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            if (intent.ActivityType != null)
                Activity.Launch(intent.ActivityType, intent);
            else if (intent.Action == Intent.ActionInstallPackage)
                Console.WriteLine("Install package: " + intent.Data);
            else
                Console.WriteLine("StartActivity: " + intent);
        }
    }

    public class BroadcastReceiver
    {
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x00000001,
        SingleTop = 0x20000000,
        NewTask = 0x10000000
    }

    public class ComponentName
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; }
        public string ClassName { get; }

        public string FlattenToShortString() => PackageName + "/" + (ClassName.StartsWith(PackageName + ".") ? ClassName.Substring(PackageName.Length) : ClassName);
    }

    public class IntentFilter
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        public string Action { get; }
    }

    public class Intent
    {
        public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";
        public const string ActionInstallPackage = "android.intent.action.INSTALL_PACKAGE";
        public const string ActionSend = "android.intent.action.SEND";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraText = "android.intent.extra.TEXT";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context context, Type type)
        {
            ActivityType = type;
            Component = new ComponentName(context.PackageName, type.FullName);
        }

        internal Type ActivityType { get; }
        internal Bundle Extras { get; } = new Bundle();

        public string Action { get; }
        public ComponentName Component { get; private set; }
        public Net.Uri Data { get; private set; }
        public ActivityFlags Flags { get; private set; }

        public bool HasExtra(string name) => Extras.Map.ContainsKey(name);
        public string GetStringExtra(string name) => Extras.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => Extras.Map.TryGetValue(name, out var value) && value is int i ? i : defaultValue;

        public Intent PutExtra(string name, string value)
        {
            Extras.PutString(name, value);
            return this;
        }

        public Intent PutExtras(Bundle extras)
        {
            foreach (var pair in extras.Map)
                Extras.Map[pair.Key] = pair.Value;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetData(Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetComponent(ComponentName component)
        {
            Component = component;
            return this;
        }

        public override string ToString() => "Intent { act=" + Action + " cmp=" + Component?.FlattenToShortString() + " dat=" + Data + " extras=" + Extras + " }";
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        void Apply();
    }

    /// <summary>Kept as Android keeps it: &lt;device&gt;/shared_prefs/&lt;name&gt;.xml, a map of string elements.</summary>
    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly Dictionary<string, SharedPreferences> opened = new Dictionary<string, SharedPreferences>();
        readonly string file;
        readonly Dictionary<string, string> values;

        public static SharedPreferences Get(string name)
        {
            var file = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "shared_prefs", name + ".xml");
            lock (opened)
                return opened.TryGetValue(file, out var prefs) ? prefs : opened[file] = new SharedPreferences(file);
        }

        SharedPreferences(string file)
        {
            this.file = file;
            values = File.Exists(file) ? XElement.Load(file).Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value) : new Dictionary<string, string>();
        }

        public string GetString(string key, string defValue) => values.TryGetValue(key, out var value) ? value : defValue;

        /// <summary>
        /// The editor is the preferences object itself, so PutString values can be read with
        /// GetString before Apply. On Android they become visible only after apply or commit.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            values[key] = value;
            return this;
        }

        /// <summary>
        /// The file is written synchronously here, whereas Android updates memory at once and
        /// writes the disk in the background.
        /// </summary>
        public void Apply()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            new XElement("map", values.Select(v => new XElement("string", new XAttribute("name", v.Key), v.Value))).Save(file);
        }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        /// <summary>Opens Resources/raw/&lt;name&gt; beside the app, name being the app's Resource.Raw constant of that id.</summary>
        public Stream OpenRawResource(int id)
        {
            // When no Resource.Raw constant has this id, First throws InvalidOperationException
            // here, not Resources.NotFoundException as on Android.
            var name = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(a.GetName().Name + ".Resource+Raw")).Where(t => t != null)
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static))
                .First(f => f.IsLiteral && (int)f.GetRawConstantValue() == id).Name;
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", "raw");
            return File.OpenRead(Directory.GetFiles(dir).First(f => Path.GetFileNameWithoutExtension(f) == name));
        }
    }
}

namespace AndroidX.Core.Content
{
    public class FileProvider
    {
        /// <summary>
        /// content://authority/name/path for a file under one of the roots that the provider of that
        /// authority lists in its paths resource (AndroidManifest.xml and Resources/xml beside the
        /// app). This app's roots are external-files-path ones.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var provider = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Descendants("provider")
                .First(p => (string)p.Attribute(android + "authorities") == authority);
            var paths = ((string)provider.Element("meta-data").Attribute(android + "resource")).Replace("@xml/", "");
            // Only external-files-path roots are searched here. The AndroidX FileProvider also
            // honours files-path, cache-path, external-path and the other root kinds.
            foreach (var root in XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "xml", paths + ".xml")).Root.Elements("external-files-path"))
            {
                var folder = Path.GetFullPath(Path.Combine(context.GetExternalFilesDir(null).AbsolutePath, (string)root.Attribute("path") ?? ""));
                var relative = Path.GetRelativePath(folder, file.AbsolutePath);
                if (!relative.StartsWith(".."))
                    return Android.Net.Uri.Parse("content://" + authority + "/" + (string)root.Attribute("name") + "/" + relative.Replace(Path.DirectorySeparatorChar, '/'));
            }
            throw new ArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
        }
    }
}
