// Stand-in for Mono.Android (Android.Graphics, Android.Media, Android.Net, Android.Telephony, Android.Text, Android.Util, Android.Provider, Android.Security.Keystore, Android.Locations): plain values of a connected phone, the log on the console.
using System;

namespace Android.Graphics
{
    public class Typeface
    {
        public static Typeface SansSerif { get; } = new Typeface();
    }

    public enum TypefaceStyle
    {
        Normal = 0
    }
}

namespace Android.Media
{
    public static class MediaScannerConnection
    {
        /// <summary>
        /// This stub does nothing and never calls back, unlike Android, which scans the files.
        /// </summary>
        public static void ScanFile(Content.Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
        }

        public interface IOnScanCompletedListener
        {
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo { get; } = new NetworkInfo();
    }

    public class NetworkInfo
    {
        /// <summary>
        /// Always true in this stub, whatever the network state, unlike Android.
        /// </summary>
        public bool IsConnected => true;
    }
}

namespace Android.Telephony
{
    public class TelephonyManager
    {
        public static TelephonyManager FromContext(Content.Context context) => new TelephonyManager();
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassNumber = 2,
        NumberFlagSigned = 4096,
        NumberFlagDecimal = 8192
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Error(string tag, string msg)
        {
            Console.WriteLine("E/" + tag + ": " + msg);
            return 0;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
    }
}

namespace Android.Security.Keystore
{
    public static class KeyProperties
    {
    }
}

namespace Android.Locations
{
    public class LocationManager
    {
    }
}
