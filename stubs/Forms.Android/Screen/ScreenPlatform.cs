// Stands in for the platform services of Xamarin.Forms on Android (Xamarin.Forms.Platform.Android):
// the main thread's message queue (Looper), timers, device info, named sizes, the isolated store,
// and the system resources. The main thread is the one that runs the text screen (Screen).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The main thread's queue: everything the app does on the UI thread runs from here.</summary>
    public static class MainLoop
    {
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly SynchronizationContext context = new MainContext();
        public static Thread Thread { get; private set; }
        /// <summary>Called after each item run on the main thread (the screen checks what page shows).</summary>
        public static Action AfterEach;
        /// <summary>Exceptions thrown by work on the main thread (on a phone: the app stops).</summary>
        public static Action<Exception> OnError = e => Console.Error.WriteLine("! " + e);

        /// <summary>Makes the calling thread the main thread and installs the context that posts to the queue.</summary>
        public static void Attach()
        {
            Thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(context);
        }

        public static bool IsMainThread => Thread == Thread.CurrentThread;

        public static void Post(Action a)
        {
            lock (queue) { queue.Enqueue(a); Monitor.PulseAll(queue); }
        }

        /// <summary>Runs one queued item; false when the queue is empty.</summary>
        public static bool RunOne()
        {
            Action a;
            lock (queue) { if (queue.Count == 0) return false; a = queue.Dequeue(); }
            Invoke(a);
            return true;
        }

        public static void Invoke(Action a)
        {
            // Main-thread work always runs in the main context, as on a Looper thread, even where an async
            // method has put back the caller's context; the caller's (a test's) is restored after.
            var caller = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try { a(); } catch (Exception e) { OnError(e); }
            try { AfterEach?.Invoke(); } catch (Exception e) { OnError(e); }
            SynchronizationContext.SetSynchronizationContext(caller);
        }

        /// <summary>Waits up to ms for work to be queued; true when some is there.</summary>
        public static bool WaitWork(int ms)
        {
            lock (queue)
            {
                if (queue.Count == 0) Monitor.Wait(queue, ms);
                return queue.Count > 0;
            }
        }

        /// <summary>Runs the queue until no new work arrives for settleMs (at most maxMs in all).</summary>
        public static void Pump(int settleMs, int maxMs = 10000)
        {
            if (!IsMainThread) Attach();
            var sw = Stopwatch.StartNew();
            do { while (RunOne() && sw.ElapsedMilliseconds < maxMs) { } }
            while (sw.ElapsedMilliseconds < maxMs && WaitWork(settleMs));
        }

        sealed class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    MainLoop.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>Device.PlatformServices as the Android platform gives it.</summary>
    public class ScreenPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        public static bool QuitRequested;

        public bool IsInvokeRequired => !MainLoop.IsMainThread;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);
        public Ticker CreateTicker() => new ScreenTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri);
        public IIsolatedStorageFile GetUserStoreForApplication() => new ScreenStore();
        public void OpenUriAction(Uri uri) => Screen.Note("open " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainLoop.Post(() =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan); else timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => QuitRequested = true;

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 40)));
    }

    /// <summary>No frame clock: animations jump to their end at once.</summary>
    class ScreenTicker : Ticker
    {
        public override bool SystemEnabled => false;
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    /// <summary>A 360x640 dp phone at density 2, portrait.</summary>
    class ScreenDeviceInfo : DeviceInfo
    {
        public ScreenDeviceInfo() { CurrentOrientation = DeviceOrientation.Portrait; }
        public override Size PixelScreenSize => new Size(720, 1280);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 2;
    }

    public class ScreenSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties: kept in the app's private files.</summary>
    public class ScreenDeserializer : IDeserializer
    {
        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify), "PropertyStore.forms");
        static readonly System.Runtime.Serialization.DataContractSerializer serializer =
            new System.Runtime.Serialization.DataContractSerializer(typeof(Dictionary<string, object>));

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> d = null;
            try { if (File.Exists(FilePath)) using (var f = File.OpenRead(FilePath)) d = (IDictionary<string, object>)serializer.ReadObject(f); }
            catch (Exception e) { Console.Error.WriteLine("! properties: " + e.Message); }
            return Task.FromResult(d ?? new Dictionary<string, object>());
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using (var f = File.Create(FilePath)) serializer.WriteObject(f, new Dictionary<string, object>(properties));
            return Task.CompletedTask;
        }
    }

    /// <summary>The app's isolated store: a folder in the app's private files.</summary>
    class ScreenStore : IIsolatedStorageFile
    {
        static string P(string path) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify), ".isolated", path.TrimStart('/'));

        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(P(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            var p = P(path);
            Directory.CreateDirectory(Path.GetDirectoryName(p));
            return Task.FromResult<Stream>(new FileStream(p, mode, access, share));
        }
    }
}
