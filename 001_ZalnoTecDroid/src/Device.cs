/*
 * Android versions of device services for the shared code: deleting a file, reading the device
 * model and private folder, posting a notification, starting an external companion app with a JSON
 * payload, and listing photo files. The external launch prefers one of two package names. When
 * neither can handle the intent it shows a toast instead. The launched app's result comes back
 * through MainActivity.OnActivityResult.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

using Java.IO;

using ZalnoTec;
using ZalnoTec.Dependencias;

using Xamarin.Forms;

using ZalnoTec.Pages;
using ZalnoTec.Class;
using Plugin.DeviceInfo;

[assembly: Xamarin.Forms.Dependency(typeof(ZalnoTec.Droid.Device))]
namespace ZalnoTec.Droid
{
    public class Device : iDevice
    {
        /// <summary>
        /// Deletes the file at the path if it exists; a missing file is ignored.
        /// </summary>
        public void Deleta(string caminho)
        {
            Java.IO.File arquivo = new Java.IO.File(caminho);

            if (arquivo.Exists() && arquivo.Delete())
                arquivo.Delete();
        }

        public string GetInfo()
        {
            return CrossDeviceInfo.Current.Model;
        }

        public string GetPath()
        {
            // On Android, Personal maps to the app's private files folder, not the SD card,
            // whatever the variable name suggests.
            string sdPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            return sdPath;
        }

        /// <summary>
        /// Hands off to MainActivity, which stores objJSON in the intent extras under the key given
        /// by extra.
        /// </summary>
        public void enviarNotificacao(string titulo, string texto, string objJSON, string extra = "DATA")
        {
            MainActivity.enviarNotificacao(titulo, texto, objJSON, extra);           
        }

        public void OpenAppNorbebex(string extraJSON = "")
        {
            Intent appNorbebex = getAppNorbebex("com.galvotix.norbebex");
            Intent appNorbebex2 = getAppNorbebex("br.dratevik.norbebex");

            Intent intent = null;
            // The second package is preferred. When it is chosen and the payload equals the first
            // package's name, the payload is swapped to the second name.
            if (IsAvailable(appNorbebex2))
            {
                intent = appNorbebex2;
                switch (extraJSON)
                {
                    case "com.galvotix.norbebex":
                        extraJSON = "br.dratevik.norbebex";
                        break;
                }
            }
            else if (IsAvailable(appNorbebex))
                intent = appNorbebex;

            // IsAvailable returns false for null, so when neither app is installed the toast path
            // runs. MainActivity.OnActivityResult receives request code 0 back.
            if (IsAvailable(intent))
            {
                intent.PutExtra(Intent.ExtraText, extraJSON);
                ((Android.App.Activity)(Forms.Context)).StartActivityForResult(intent, 0);
            }
            else
            {
                Toast toast = Android.Widget.Toast.MakeText(Forms.Context, "O Norbebex não está instalado.", Android.Widget.ToastLength.Long);
                toast.SetGravity(Android.Views.Gravity.GetAbsoluteGravity(GravityFlags.Bottom, GravityFlags.Center), 0, 10);
                toast.Show();
            }
        }

        /// <summary>
        /// Explicit VIEW intent aimed at the package's ExternalCallActivity. SingleTop avoids a
        /// second copy when that activity is already on top.
        /// </summary>
        private Intent getAppNorbebex(string package)
        {
            Intent intent = new Intent("android.intent.action.VIEW");
            intent.AddFlags(ActivityFlags.SingleTop);

            intent.SetComponent(new ComponentName(package, package + ".ExternalCallActivity"));

            return intent;
        }

        public static bool IsAvailable(Intent intent)
        {
            // True when the package manager finds at least one activity that can handle the
            // intent.
            return (intent == null) ? false : Forms.Context.PackageManager.QueryIntentActivities(intent, 0).Count != 0;
        }

        /// <summary>
        /// Lists files in a fixed photo folder under external storage. The name test is a
        /// case-sensitive substring match, so 'a.jpg' and 'a.jpg.old' pass but 'a.JPG' does not. A
        /// missing folder throws inside the try, the error is logged, and an empty list is
        /// returned.
        /// </summary>
        public List<ArquivoFoto> GetFiles()
        {
            string sdPath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath.ToString();
            System.Collections.Generic.List<ArquivoFoto> actual_list = new System.Collections.Generic.List<ArquivoFoto>();

            //Pega pasta das fotos 
            string uri = sdPath + "/Android/data/br.com.dratevik.inventario/files/Pictures/fotos/";

            DirectoryInfo d = new DirectoryInfo(uri);
            try
            {
                foreach (var file in d.GetFiles())
                {
                    if (file.Name.Contains(".jpg"))
                    {
                        actual_list.Add(new ArquivoFoto() { Caminho = uri + file.Name });
                    }

                }
            }
            catch (Exception e)
            {
                Log.Error("FileListFragment", "Couldn't access the directory " + (e == null ? null : e.ToString()));
            }

            return actual_list;
        }

    }
}
