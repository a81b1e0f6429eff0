/*
 * Shows the shared picker control as a native Android spinner. Its choices come from the picker's
 * Items, and each selection is written back to SelectedIndex.
 */
using System.Collections.Generic;
using Android.Text;
using Android.Util;
using Android.Views;
using Android;
using ZalnoTec.Class;
using ZalnoTec.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using static Android.App.ActionBar;

[assembly: ExportRenderer(typeof(DratevikPicker), typeof(CustomPickerRenderer))]
namespace ZalnoTec.Droid
{
    public class CustomPickerRenderer : ViewRenderer<DratevikPicker, Android.Widget.Spinner>
    {
        Xamarin.Forms.Picker picker;

        protected override void OnElementChanged(ElementChangedEventArgs<DratevikPicker> e)
        {
            base.OnElementChanged(e);

            // Builds the spinner only on first attachment. When an old element is present or no
            // element is set, the existing control is kept.
            if (e.OldElement != null || this.Element == null)
                return;

            picker = e.NewElement;
            IList<string> items = e.NewElement.Items;
            Android.Widget.Spinner spinner = new Android.Widget.Spinner(this.Context);
            // Spinner positions map one to one onto Items, so choosing position 2 sets
            // SelectedIndex to 2.
            spinner.ItemSelected += spinner_ItemSelected;
            Android.Widget.ArrayAdapter<string> adapter = new Android.Widget.ArrayAdapter<string>(this.Context, Android.Resource.Layout.SimpleSpinnerItem, items);
            
            // Uses the platform's stock layouts for the closed item and for the drop-down rows.
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);            
            spinner.Adapter = adapter;
            base.SetNativeControl(spinner);
        }

        private void spinner_ItemSelected(object sender, Android.Widget.AdapterView.ItemSelectedEventArgs e)
        {
            picker.SelectedIndex = e.Position;
        }
    }
}
