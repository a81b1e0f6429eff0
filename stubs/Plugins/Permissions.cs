// Stands in for the Plugin.Permissions package (Android): every permission is granted.
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus
    {
        Granted,
        Unknown
    }
}

namespace Plugin.Permissions
{
    public class CameraPermission
    {
    }

    public class LocationPermission
    {
    }

    public class StoragePermission
    {
    }

    public static class CrossPermissions
    {
        public static PermissionsImplementation Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        /// <summary>
        /// Asks no one here; the real package shows the Android permission dialog.
        /// </summary>
        public Task<PermissionStatus> RequestPermissionAsync<T>()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        /// <summary>Requests are answered at once, so no answer is pending here.</summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
