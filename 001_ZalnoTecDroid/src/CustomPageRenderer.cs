/*
 * Applies to every Xamarin.Forms Page on Android, swallowing the volume up and down keys and
 * passing every other key to the default handling.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZalnoTec.Class;
using ZalnoTec.Droid;
using Android.Views;

[assembly: ExportRenderer(typeof(Page), typeof(CustomPageRenderer))]

namespace ZalnoTec.Droid
{
    public class CustomPageRenderer : PageRenderer
    {
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            switch (keyCode)
            {
                case Keycode.VolumeUp:
                    // Returning true marks the press as handled, so the system does not change the
                    // volume.
                    return true;
                case Keycode.VolumeDown:
                    return true;
                default:
                    return base.OnKeyDown(keyCode, e);
            }
        }
    }
}
