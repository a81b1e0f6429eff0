// Stands in for the Plugin.DeviceInfo package (Xam.Plugin.DeviceInfo, Android): the device id is
// made once and kept in the device folder ($HOME); the model is this machine's name.
using System;
using System.IO;

namespace Plugin.DeviceInfo
{
    public class CrossDeviceInfo
    {
        public static CrossDeviceInfo Current { get; } = new CrossDeviceInfo();

        public string Id
        {
            get
            {
                string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "android_id");
                if (!File.Exists(file))
                    File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
                return File.ReadAllText(file);
            }
        }

        public string Model => Environment.MachineName;
    }
}
