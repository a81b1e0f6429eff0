using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalnoTec.Tests
{
    /// <summary>
    /// A phone with a new device folder: the app is started through the Host's launch code in an
    /// assembly context of its own, so each phone starts from fresh statics, and is driven with the
    /// screen's commands.
    /// </summary>
    public sealed class Phone
    {
        static int count;
        readonly Type screen;

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "zalnotec-phone-" + Guid.NewGuid().ToString("N"));

        /// <summary>A phone with a new device folder, or the app started again on a folder with intent extras (NAME=value).</summary>
        public Phone(string folder = null, params string[] extras)
        {
            Folder = folder ?? Folder;
            // The test's thread becomes the phone's main thread, without the test runner's context.
            SynchronizationContext.SetSynchronizationContext(null);
            var context = new PhoneContext("phone" + Interlocked.Increment(ref count));
            screen = context.LoadFromAssemblyName(new AssemblyName("Xamarin.Forms.Platform.Android")).GetType("Xamarin.Forms.Platform.Android.Screen");
            var launcher = context.LoadFromAssemblyName(new AssemblyName("Host")).GetType("ZalnoTec.Host.Launcher");
            launcher.GetMethod("Start").Invoke(null, new object[] { Folder, extras });
        }

        public string Text => (string)screen.GetProperty("Text").GetValue(null);

        public string Run(string command) => (string)screen.GetMethod("Run").Invoke(null, new object[] { command });

        /// <summary>Lets the app run until the screen shows the text; fails the test otherwise.</summary>
        public string WaitFor(string text, int seconds = 20)
        {
            bool shown = (bool)screen.GetMethod("WaitFor").Invoke(null, new object[] { text, TimeSpan.FromSeconds(seconds) });
            Assert.True(shown, "the screen never showed \"" + text + "\":\n" + Text);
            return Text;
        }

        /// <summary>The number the screen gives the first line that shows the text.</summary>
        public int Number(string text)
        {
            var match = System.Text.RegularExpressions.Regex.Match(Text, @"\[(\d+)\][^\n]*" + System.Text.RegularExpressions.Regex.Escape(text));
            Assert.True(match.Success, "the screen shows no \"" + text + "\":\n" + Text);
            return int.Parse(match.Groups[1].Value);
        }

        public string Tap(string text) => Run("tap " + Number(text));

        /// <summary>Configures the new device against the hub, as ConfiguracaoPage asks for it.</summary>
        public string Configure(string hubUrl, string company = "7")
        {
            WaitFor("[ConfiguracaoPage]");
            Run("type 3 tablet-test");
            Run("type 4 " + company);
            Run("type 5 " + hubUrl);
            return Tap("Validar");
        }

        public string Login(string login, string password)
        {
            Run("type " + Number("entry:") + " " + login);
            return Run("type " + Number("password:") + " " + password);
        }

        /// <summary>A new phone, configured against the hub and back on the login screen.</summary>
        public static Phone Configured(Hub hub, Phone phone = null)
        {
            phone ??= new Phone();
            phone.Configure(hub.Url);
            phone.WaitFor("Dados validados");
            phone.Run("yes");
            phone.WaitFor("[LoginPage]");
            return phone;
        }

        /// <summary>A configured phone, logged in, with the service orders downloaded (as "1001 - ..." in the list), on the measurement list.</summary>
        public static Phone WithOrders(Hub hub, string login, string password, params string[] orders) =>
            Configured(hub).LoggedInWithOrders(login, password, orders);

        /// <summary>Logs the configured phone in and downloads the service orders.</summary>
        public Phone LoggedInWithOrders(string login, string password, params string[] orders)
        {
            Login(login, password);
            WaitFor("[ObjetivoPage]");
            return Download(orders);
        }

        /// <summary>From the measurement list, downloads the service orders.</summary>
        public Phone Download(params string[] orders)
        {
            var phone = this;
            phone.Run("menu");
            phone.Tap("Baixar operações");
            phone.WaitFor(orders[0] + " - ");
            foreach (var order in orders) phone.Tap(order + " - ");
            phone.Tap("Baixar ordens de serviço");
            phone.WaitFor("Ordens de serviço baixadas com sucesso");
            phone.Run("no");
            phone.WaitFor("[ObjetivoPage]");
            return phone;
        }

        /// <summary>From the measurement list, opens the plot of the stand on the variables screen, going on without a GPS fix.</summary>
        public Phone OpenPlot(string stand, string plot)
        {
            Tap(stand);
            WaitFor("[ParcelasPage]");
            Tap(plot);
            WaitFor("Deseja continuar sem a coordenada");
            Run("yes");
            WaitFor("[VariaveisPage]");
            return this;
        }

        /// <summary>Answers the current item (the first entry on the screen).</summary>
        public string Answer(string value) => Run("type " + Number("entry:") + " " + value);

        /// <summary>Runs a query on the device's database, with the values as @p0, @p1..., and returns the first column of the first row.</summary>
        public object DeviceScalar(string sql, params object[] values)
        {
            using var device = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(Folder, "data.sqlite") + ";Pooling=False");
            device.Open();
            using var query = device.CreateCommand();
            query.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
                query.Parameters.AddWithValue("@p" + i, values[i]);
            return query.ExecuteScalar();
        }

        sealed class PhoneContext : AssemblyLoadContext
        {
            public PhoneContext(string name) : base(name)
            {
            }

            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                bool shared = name.Name.StartsWith("System.") || name.Name.StartsWith("Microsoft.") || name.Name.StartsWith("xunit");
                return !shared && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
