/*
 * Gives NumericTextBox entries on Android a number keyboard that also accepts a minus sign and a
 * decimal point.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Text;
using ZalnoTec.Class;
using ZalnoTec.Droid;


[assembly: ExportRenderer(typeof(NumericTextBox), typeof(CustomNumericTextboxRenderer))]

namespace ZalnoTec.Droid
{
    public class CustomNumericTextboxRenderer : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);
            // ClassNumber selects the number keyboard, and the OR-ed signed and decimal flags add
            // the minus and decimal-separator keys.
            Control.InputType = InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal | InputTypes.ClassNumber;
        }
    }
}
