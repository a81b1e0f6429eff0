/*
 * Installs an update of the running Android app from bytes handed over by shared code, which
 * reaches this class through IAtualizador and the Xamarin.Forms dependency registration.
 * atualizaApp first checks the battery, then writes the package to the app's external Downloads
 * folder. It then confirms the package has the app's own name and signature set, and finally
 * passes it to the system installer. The two version getters read the installed package's version
 * name and code from PackageManager.
 */
using System.Linq;
using Xamarin.Forms;
using ZalnoTec.Dependencias;
using Android.Content;
using System.Threading.Tasks;
using Android.Content.PM;
using System.IO;
using System.Text;
using Android.OS;
using Android.Net;
using Android.App;
using AndroidX.Core.Content;

[assembly: Xamarin.Forms.Dependency(typeof(ZalnoTec.Droid.Atualizador))]
namespace ZalnoTec.Droid
{
    public class Atualizador : IAtualizador
    {
        private Context Contexto = Android.App.Application.Context;
        /// <summary>
        /// The task faults with BatteryException or InvalidOperationException. Completing only
        /// means the installer screen was started, not that the update was installed.
        /// </summary>
        public Task atualizaApp(byte[] appBytes)
        {
            return Task.Run(async () =>
            {
                var batteryManager = new BatteryManager();
                if (!bateriaPermiteAtualizacao())
                    throw new BatteryException();                

                string arquivo = GetPath(Constantes.androidApkName);
                // FileMode.Create replaces any package left at the same path by an earlier
                // attempt.
                BinaryWriter writer = new BinaryWriter(File.Open(arquivo, FileMode.Create));
                writer.Write(appBytes);
                writer.Flush();
                writer.Close();

                // A rejected package is deleted before throwing, so it cannot be installed later
                // from disk.
                if (!apkPertenceAoApp(arquivo))
                {
                    File.Delete(arquivo);
                    throw new System.InvalidOperationException("Pacote de atualização inválido.");
                }

                Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionInstallPackage);
                Android.Net.Uri data = null;

                // From Android 7 a file URI may not leave the app, so the package goes to the
                // installer through the app's FileProvider, with read access granted.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                    data = FileProvider.GetUriForFile(Contexto, Contexto.PackageName + ".fileprovider", new Java.IO.File(arquivo));
                else
                    data = Android.Net.Uri.FromFile(new Java.IO.File(arquivo));
                // NewTask is required because the activity is started from the application context
                // rather than an activity. The read grant lets the installer open the FileProvider
                // URI.
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission);
                intent.SetData(data);
                Contexto.StartActivity(intent);
            });
        }

        public string GetDcrVersion()
        {
            PackageManager manager = Contexto.PackageManager;
            PackageInfo info = manager.GetPackageInfo(Contexto.PackageName, 0);
            return info.VersionName;
        }

        public int GetNumberVersion()
        {
            PackageManager manager = Contexto.PackageManager;
            PackageInfo info = manager.GetPackageInfo(Contexto.PackageName, 0);
            return info.VersionCode;
        }

        private bool apkPertenceAoApp(string arquivo)
        {
            PackageManager manager = Contexto.PackageManager;
            // Returns null when the file cannot be parsed as a package, which counts as a
            // rejection.
            PackageInfo apk = manager.GetPackageArchiveInfo(arquivo, PackageInfoFlags.Signatures);
            if (apk == null || apk.PackageName != Contexto.PackageName || apk.Signatures == null || apk.Signatures.Count == 0)
                return false;

            PackageInfo instalado = manager.GetPackageInfo(Contexto.PackageName, PackageInfoFlags.Signatures);
            // Equal counts, together with every package signature being present in the installed
            // set, make the two signature sets match.
            if (instalado.Signatures == null || instalado.Signatures.Count != apk.Signatures.Count)
                return false;

            return apk.Signatures.All(a => instalado.Signatures.Any(s => s.Equals(a)));
        }

        private bool bateriaPermiteAtualizacao()
        {
            IntentFilter ifilter = new IntentFilter(Intent.ActionBatteryChanged);
            Intent batteryIntent = Contexto.RegisterReceiver(null, ifilter);
            // With a null receiver, RegisterReceiver only returns the last sticky battery
            // broadcast and registers nothing.
            BatteryStatus status = (BatteryStatus)batteryIntent.GetIntExtra(BatteryManager.ExtraStatus, -1);

            bool isCharging = status == BatteryStatus.Charging || status == BatteryStatus.Full;

            int level = batteryIntent.GetIntExtra(BatteryManager.ExtraLevel, -1);
            int scale = batteryIntent.GetIntExtra(BatteryManager.ExtraScale, -1);

            // With level 12 and scale 100 the ratio is 0.12, so 12 percent.
            double batteryPct = (float)level / (float)scale;

            // Above 15 percent always passes. Above 10 and up to 15 percent passes only while
            // charging or full, so 12 percent needs a charger. At 10 percent or below the update
            // is refused.
            return (batteryPct * 100 > 15 || batteryPct * 100 > 10 && isCharging);
        }

        /// <summary>
        /// Builds the path inside the app-specific external Downloads directory, where the package
        /// is written and later shared through FileProvider.
        /// </summary>
        private string GetPath(string nomeArquivo)
        {
            StringBuilder buildPath = new StringBuilder();

            buildPath.Append(Contexto.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads));
            buildPath.Append(Java.IO.File.Separator);
            buildPath.Append(nomeArquivo);

            return buildPath.ToString();

        }
    }
}
