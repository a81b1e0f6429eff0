/*
 * Hosts the Forms application on Android and passes platform events into it. OnCreate sets up the
 * Forms, maps, plotting and dialog libraries, sets the resource culture, builds App with an
 * optional launch extra, loads it and then asks for storage permission. Hardware key presses go to
 * the current page first. Notifications relaunch this activity with a JSON extra. Results from the
 * external app started by Device are parsed from JSON and either reload the application or show a
 * toast.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Globalization;
using System.IO;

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

using ZalnoTec;
using ZalnoTec.Dependencias;

using Plugin.Messaging;
using Plugin.Permissions;

using Xamarin.Forms;

using ZalnoTec.Pages;
using ZalnoTec.Class;

using Newtonsoft.Json;
using Acr.UserDialogs;
using XLabs.Forms;
using ZalnoTec.Resx;

namespace ZalnoTec.Droid
{
    /// <summary>
    /// Locked to portrait. Declaring orientation and screen-size changes keeps the activity from
    /// being recreated on rotation, and AdjustPan pans the window over the soft keyboard instead of
    /// resizing it.
    /// </summary>
    [Activity(Label = "DRATEVIK - " + "Inventario",
              Icon = "@drawable/ic_launcher",
              Theme = "@style/MyCustomTheme",
              MainLauncher = false,
              ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize,
              ScreenOrientation = ScreenOrientation.Portrait,
              WindowSoftInputMode = SoftInput.AdjustPan)]
    public class MainActivity : XFormsApplicationDroid
    {
        /// <summary>
        /// Set to this activity in OnCreate so static helpers can reach it; null until OnCreate has
        /// run.
        /// </summary>
        public static Context contexto;

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // The current page sees every key press first, and the default handling still runs
            // afterwards.
            if (VariaveisPage.Current != null)
            {
                VariaveisPage.Current.botaoFisico(keyCode);
            }

            return base.OnKeyDown(keyCode, e);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Every menu item, including the action bar's home button, acts as Back; false is
            // returned either way.
            this.OnBackPressed();
            return false;
        }

        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Android.Views.View decorView = Window.DecorView;
            // The decor view is stored in a shared constant for code outside the activity.
            Constantes.screem = decorView;

            contexto = this;

            // Forms.Init must come before the other library setup calls and before App is created,
            // because App uses Forms services.
            Forms.Init(this, bundle);
            Xamarin.FormsMaps.Init(this, bundle);
            OxyPlot.Xamarin.Forms.Platform.Android.PlotViewRenderer.Init();
            UserDialogs.Init(() => (Android.App.Activity)Forms.Context);

            // The culture is set before App is built so its pages load localised strings.
            AppResources.Culture = System.Globalization.CultureInfo.CurrentCulture;
            var app = new App();

            if (this.Intent.HasExtra("CD_MEDICAO_PARCELA"))
                app.CD_MEDICAO_PARCELA = Convert.ToInt32(this.Intent.GetStringExtra("CD_MEDICAO_PARCELA"));            

            this.ActionBar.SetIcon(global::Android.Resource.Color.Transparent);

            // Permission is asked for only after the app is loaded. OnCreate is async void, so
            // Android does not wait for this.
            LoadApplication(app);

            await requestPermissionsAsync();
        }

        /// <summary>
        /// Writes the exception text to a log file in the app's external data folder and, when
        /// email is available, sends it as an attachment. The file name joins the date parts and
        /// then hour, minute and second without padding, so a time of 9:07:04 becomes 974.
        /// </summary>
        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            var path = Android.OS.Environment.ExternalStorageDirectory.ToString() + "/Android/data/br.com.dratevik.inventario/files/logs";
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            path = path + "/" + DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString() + "-" +
                DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString() + "-logs.txt";

            File.WriteAllText(path, unhandledExceptionEventArgs.ExceptionObject.ToString());

            var file = new Java.IO.File(path);
            var email = CrossMessaging.Current.EmailMessenger;
            if (email.CanSendEmail)
            {
                var message = new EmailMessageBuilder()
                    .To("mobile@company.example")
                    .Subject("log")
                    .Body("log gerado com sucesso")
                    .WithAttachment(file)
                    .Build();
                email.SendEmail(message);
            }
        }

        /// <summary>
        /// Checks storage permission and asks for it only when it is not granted. Any failure shows
        /// an alert through the app's navigator.
        /// </summary>
        private async Task requestPermissionsAsync()
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
            }
            catch
            {
                await App.Navegador.DisplayAlert(AppResources.alert, AppResources.errorOnRequestDevicePermissions, AppResources.ok);
            }
        }

        /// <summary>
        /// Posts a notification that reopens MainActivity with objJSON stored under the extra key.
        /// The pending-intent request code and the notification id are both 0, and CancelCurrent is
        /// used, so each call replaces the earlier notification and its intent.
        /// </summary>
        public static void enviarNotificacao(string titulo, string texto, string objJSON, string extra)
        {
            Intent notIntent = new Intent(global::Android.App.Application.Context, typeof(MainActivity));
            Android.OS.Bundle extras = new Android.OS.Bundle();
            extras.PutString(extra, objJSON);
            notIntent.PutExtras(extras);

            PendingIntent contentIntent = PendingIntent.GetActivity(global::Android.App.Application.Context, 0, notIntent, PendingIntentFlags.CancelCurrent);            
            Notification notif = new Notification.Builder(global::Android.App.Application.Context)
                                .SetAutoCancel(true)
                                .SetContentIntent(contentIntent)
                                .SetContentTitle(titulo)
                                .SetContentText(texto)
                                .SetDefaults(NotificationDefaults.Vibrate)
                                .SetSmallIcon(Resource.Drawable.ic_launcher)
                                .Build();

            NotificationManager notificationManager = global::Android.App.Application.Context.GetSystemService(Context.NotificationService) as NotificationManager;
            notificationManager.Notify(0, notif);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Handles results for any request code. An OK result with a text extra is parsed as
            // JSON: success reloads the app with a new App built from the result, and failure
            // shows the returned message. An OK result without data or text does nothing.
            if (resultCode == Result.Ok)
            {
                try
                {
                    if (data != null)
                    {
                        string retorno = data.GetStringExtra(Intent.ExtraText);
                        if (retorno != null)
                        {
                            var norbebexResult = JsonConvert.DeserializeObject(retorno, typeof(norbebexResultJSON));

                            if(((norbebexResultJSON)norbebexResult).success)
                            {
                                this.LoadApplication(new App((norbebexResultJSON)norbebexResult));
                            }
                            else
                            {
                                Toast toast = Android.Widget.Toast.MakeText(this, ((norbebexResultJSON)norbebexResult).message, Android.Widget.ToastLength.Long);
                                toast.SetGravity(Android.Views.Gravity.GetAbsoluteGravity(GravityFlags.Bottom, GravityFlags.Center), 0, 10);
                                toast.Show();
                            }
                        }
                    }
                }
                catch(Exception)
                {
                    // Malformed JSON, or any other failure while reloading, ends in this generic
                    // toast.
                    Toast toast = Android.Widget.Toast.MakeText(this, "Erro geral", Android.Widget.ToastLength.Long);
                    toast.SetGravity(Android.Views.Gravity.GetAbsoluteGravity(GravityFlags.Bottom, GravityFlags.Center), 0, 10);
                    toast.Show();
                }                
            }
            else
            {                
                // Every result other than OK, including a user backing out of the external app,
                // gets this toast.
                Toast toast = Android.Widget.Toast.MakeText(this, "Erro geral. Causa desconhecida/não mapeada", Android.Widget.ToastLength.Long);
                toast.SetGravity(Android.Views.Gravity.GetAbsoluteGravity(GravityFlags.Bottom, GravityFlags.Center), 0, 10);
                toast.Show();
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwarded to the permissions plugin so its pending RequestPermissionAsync call can
            // complete.
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
