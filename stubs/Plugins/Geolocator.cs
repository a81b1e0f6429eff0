// Stands in for the Plugin.Geolocator package (Xam.Plugin.Geolocator, Android).
// The GPS fix is a setting of the device: the environment variable ZALNOTEC_GPS or the file
// "gps" in the device folder ($HOME), holding "lat,lon". Without it the GPS is not available.
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public class ListenerSettings
    {
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsListening { get; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        event EventHandler<PositionEventArgs> PositionChanged;
        Task<Position> GetPositionAsync(TimeSpan timeout);
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null);
        Task<bool> StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new GeolocatorImplementation();
    }

    public class GeolocatorImplementation : IGeolocator
    {
        public double DesiredAccuracy { get; set; }
        public bool IsListening { get; private set; }
        public bool IsGeolocationAvailable => ReadFix() != null;
        public bool IsGeolocationEnabled => ReadFix() != null;

        public event EventHandler<PositionEventArgs> PositionChanged;

        public async Task<Position> GetPositionAsync(TimeSpan timeout)
        {
            var position = ReadFix();
            if (position != null)
                return position;
            await Task.Delay(timeout);
            throw new TaskCanceledException("No GPS fix.");
        }

        /// <summary>The first update comes after minimumTime, on the main thread, if there is a fix.</summary>
        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null)
        {
            IsListening = true;
            // Sends at most one update and ignores minimumDistance, includeHeading and
            // listenerSettings, unlike the plugin, which keeps sending updates while listening.
            Task.Delay(minimumTime).ContinueWith(t => Device.BeginInvokeOnMainThread(() =>
            {
                var position = ReadFix();
                if (IsListening && position != null)
                    PositionChanged?.Invoke(this, new PositionEventArgs(position));
            }));
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            IsListening = false;
            return Task.FromResult(true);
        }

        static Position ReadFix()
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "gps");
            string text = Environment.GetEnvironmentVariable("ZALNOTEC_GPS") ?? (File.Exists(file) ? File.ReadAllText(file) : null);
            string[] parts = text?.Split(',');
            if (parts == null || parts.Length != 2
                || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double lon))
                return null;
            return new Position { Timestamp = DateTimeOffset.Now, Latitude = lat, Longitude = lon };
        }
    }
}
