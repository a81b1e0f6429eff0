/*
 * Renders CustomSwitch as a native Android Switch and keeps both in step. The native CheckedChange
 * event writes Element.IsToggled, and the element's Toggled event writes Control.Checked. Both
 * handlers are attached in OnElementChanged and detached in Dispose.
 */
using System;
using Android.Content;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZalnoTec.Class;
using ZalnoTec.Droid;

[assembly: ExportRenderer(typeof(CustomSwitch), typeof(CustomSwitchRenderer))]

namespace ZalnoTec.Droid
{
    public class CustomSwitchRenderer : ViewRenderer<CustomSwitch, Android.Widget.Switch>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<CustomSwitch> e)
        {
            base.OnElementChanged(e);

            // Unsubscribe
            if (e.OldElement != null)
            {
                e.OldElement.Toggled -= ElementToggled;
                // When the renderer leaves an old element, the method stops here after detaching,
                // so no native control is built in this call.
                return;
            }

            if (this.Element == null)
                return;

            // Instantiate the native control and assign it to the Control property
            var control = new Android.Widget.Switch(global::Xamarin.Forms.Forms.Context) { TextOn = Element.TextOn, TextOff = Element.TextOff };
            control.CheckedChange += ControlValueChanged;

            // Subscribe
            this.Element.Toggled += ElementToggled;

            this.SetNativeControl(control);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribe
                this.Control.CheckedChange -= ControlValueChanged;
                this.Element.Toggled -= ElementToggled;
            }
            base.Dispose(disposing);
        }

        void ElementToggled(object sender, ToggledEventArgs e)
        {
            Control.Checked = Element.IsToggled;
        }

        void ControlValueChanged(object sender, EventArgs e)
        {
            // Writing IsToggled raises Toggled, which sets Checked back to the same value. Since
            // that value is unchanged, no further CheckedChange fires, so the two handlers do not
            // loop.
            Element.IsToggled = Control.Checked;
        }
    }
}
