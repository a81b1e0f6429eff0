// Stands in for the XLabs.Forms package: the Android application activity and the check box,
// radio group and image button controls.
using System;
using System.Collections;
using Xamarin.Forms;

namespace XLabs.Forms
{
    public class XFormsApplicationDroid : Xamarin.Forms.Platform.Android.FormsApplicationActivity
    {
    }
}

namespace XLabs.Forms.Controls
{
    public class CheckBox : View
    {
        public static readonly BindableProperty CheckedProperty = BindableProperty.Create(nameof(Checked), typeof(bool), typeof(CheckBox), false,
            BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((CheckBox)bindable).CheckedChanged?.Invoke(bindable, new ToggledEventArgs((bool)newValue)));

        public static readonly BindableProperty DefaultTextProperty = BindableProperty.Create(nameof(DefaultText), typeof(string), typeof(CheckBox), string.Empty);

        public event EventHandler<ToggledEventArgs> CheckedChanged;

        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }

        public string DefaultText
        {
            get { return (string)GetValue(DefaultTextProperty); }
            set { SetValue(DefaultTextProperty, value); }
        }
    }

    public class BindableRadioGroup : StackLayout
    {
        /// <summary>
        /// Unlike the real control, these are not bindable and add no radio buttons.
        /// </summary>
        public IEnumerable ItemsSource { get; set; }
        public int SelectedIndex { get; set; } = -1;
    }

    public class ImageButton : Button
    {
    }
}
