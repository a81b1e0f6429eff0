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
        /// <summary>Creates the app's [Application] class, then starts its MainLauncher activity.</summary>
        public static void Start(string deviceFolder)
        {
            Directory.CreateDirectory(deviceFolder);
            Environment.SetEnvironmentVariable("HOME", deviceFolder);
            // .NET takes SpecialFolder.Personal from XDG_DOCUMENTS_DIR: the phone's storage is the device folder.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", deviceFolder);

            var types = typeof(ZalnoTec.Droid.MainActivity).Assembly.GetTypes();
            var applicationType = types.First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            application.OnCreate();

            var launcher = types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            application.StartActivity(new Intent(application, launcher));
        }
    }
}
