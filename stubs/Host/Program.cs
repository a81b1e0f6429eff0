// Stand-in for the Android OS: `dotnet run --project stubs/Host [device folder] [NAME=value ...]` starts the app on
// the text screen (default device folder: device/ under the working folder), with the intent extras given.
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms.Platform.Android;

namespace ZalnoTec.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Launcher.Start(Path.GetFullPath(args.Length > 0 ? args[0] : "device"), args.Skip(1).ToArray());
            Screen.RunConsole(Console.In, Console.Out);
        }
    }
}
