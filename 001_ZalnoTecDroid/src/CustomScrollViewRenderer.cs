/*
 * Keeps the horizontal scrollbar of a custom scroll view visible. Each time a property of the
 * Forms element changes, the renderer applies scrollbar settings again to its first native child.
 */
using System.ComponentModel;
using Android.Content;
using Android.Widget;
using Android.Views;
using ZalnoTec;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomScrollView), typeof(ZalnoTec.Droid.CustomScrollViewRenderer))]
namespace ZalnoTec.Droid
{
    public class CustomScrollViewRenderer : ScrollViewRenderer
    {
        public CustomScrollViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);

            // Subscribes only on first attachment, when the renderer has an element.
            if (e.OldElement != null || Element == null)
                return;

            if (e.OldElement != null)
                e.OldElement.PropertyChanged -= OnElementPropertyChanged;

            e.NewElement.PropertyChanged += OnElementPropertyChanged;
        }

        protected void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // With no child yet there is nothing to adjust. Otherwise fading is turned off and the
            // fade duration made very long, so the bar stays shown.
            if (ChildCount > 0)
            {
                GetChildAt(0).HorizontalScrollBarEnabled = true;
                GetChildAt(0).ScrollbarFadingEnabled = false;
                GetChildAt(0).ScrollBarFadeDuration = 999999999;
            }
        }
    }
}
