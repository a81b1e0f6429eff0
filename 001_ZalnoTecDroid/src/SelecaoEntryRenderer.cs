/*
 * Makes an Entry select all of its text when it gains focus, so typing replaces the current value.
 * The setting is applied only on first attachment.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZalnoTec.Droid;
using Android.Graphics;
using Android.Views;

namespace ZalnoTec.Droid
{
    public class SelecaoEntryRenderer : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement == null)
            {
                Control.SetSelectAllOnFocus(true);
            }
        }
    }
}
