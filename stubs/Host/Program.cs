// Stand-in for the Android OS: `dotnet run --project stubs/Host [device folder]` starts the app on
// the text screen (default device folder: device/ under the working folder).
using System;
using System.IO;
using Xamarin.Forms.Platform.Android;

namespace ZalnoTec.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Launcher.Start(Path.GetFullPath(args.Length > 0 ? args[0] : "device"));
            Screen.RunConsole(Console.In, Console.Out);
        }
    }
}
