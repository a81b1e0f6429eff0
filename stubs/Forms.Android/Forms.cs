// Stand-in for Xamarin.Forms.Platform.Android (Forms.Init, FormsApplicationActivity): starts Xamarin.Forms on the activity and hands the loaded Application to the text screen.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Platform.Android.Screen.InitPlatform();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : Activity
    {
        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            // The screen shows the application; its hardware keys and answers reach this activity.
            Screen.Load(application);
            Screen.KeyHandler = name =>
            {
                var key = (Keycode)Enum.Parse(typeof(Keycode), name, true);
                OnKeyDown(key, new KeyEvent(KeyEventActions.Down, key));
            };
            Screen.BackHandler = OnBackPressed;
            Screen.ActivityResultHandler = AnswerPendingResult;
            application.SendStart();
        }

        public override void OnBackPressed()
        {
            if (!Screen.DefaultBack())
                base.OnBackPressed();
        }
    }
}
