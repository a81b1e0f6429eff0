// Stands in for the Plugin.CurrentActivity package: the activity in front, set by the app.
using Android.App;

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public Activity Activity { get; set; }
    }
}
