// Stand-in for the Android OS: it starts the app as a phone does. The device's private storage is
// the folder in HOME (the app keeps data.sqlite, users.dat and logo.png there).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace ZalnoTec.Host
{
    public static class Launcher
    {
        /// <summary>
        /// Creates the app's [Application] class, then starts its MainLauncher activity. Extras (NAME=value) start the
        /// app as another app or a notification does: a link in DATA is shared with the activity whose intent filter
        /// takes its scheme and host; other extras go to MainActivity, as the app's own notification sends them.
        /// </summary>
        public static void Start(string deviceFolder, params string[] extras)
        {
            Directory.CreateDirectory(deviceFolder);
            Environment.SetEnvironmentVariable("HOME", deviceFolder);
            // .NET takes SpecialFolder.Personal from XDG_DOCUMENTS_DIR: the phone's storage is the device folder.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", deviceFolder);

            var types = typeof(ZalnoTec.Droid.MainActivity).Assembly.GetTypes();
            var applicationType = types.First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            application.OnCreate();

            var values = extras.Select(e => e.Split('=', 2)).ToDictionary(e => e[0], e => e.Length > 1 ? e[1] : "");
            values.TryGetValue("DATA", out var link);
            var activity = link != null ? types.First(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => link.StartsWith(f.DataScheme + "://" + f.DataHost)))
                : values.Count > 0 ? typeof(ZalnoTec.Droid.MainActivity)
                : types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var intent = new Intent(application, activity);
            if (link != null)
                intent.SetData(Android.Net.Uri.Parse(link));
            foreach (var extra in values)
                intent.PutExtra(extra.Key, extra.Value);
            application.StartActivity(intent);
        }
    }
}
