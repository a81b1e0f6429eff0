/*
 * Launcher activity shown with the splash theme and kept out of the back stack, which immediately
 * starts MainActivity. When the launching intent carries a "DATA" extra, it builds an app link
 * from the intent's data URI and that extra, then reads its "id" query parameter into a local.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

using Rivets;

using Android.Views;
using Android.Widget;

namespace ZalnoTec.Droid
{
    [Activity(Label = "DRATEVIK - Inventario", Icon = "@drawable/ic_launcher", NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/Theme.Splash", MainLauncher = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    [IntentFilter(new[] { Android.Content.Intent.ActionSend }, Categories = new[] { Android.Content.Intent.CategoryDefault },
           DataHost = "cdusosolo", DataScheme = "norbebexanalitycs")]
    public class SplashScreen : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            if (Intent.HasExtra("DATA"))
            {
                string dados = Intent.GetStringExtra("DATA");
                var appLink = new AppLinkUrl(Intent.Data.ToString(), dados);

                if (appLink != null)
                {
                    if (appLink.InputQueryParameters.ContainsKey("id"))
                    {
                        var id = appLink.InputQueryParameters["id"];
                    }
                }
            }


            // Runs on every launch, with or without link data; because NoHistory is set, pressing
            // back from MainActivity does not return here.
            StartActivity(typeof(MainActivity));
        }
    }
}
