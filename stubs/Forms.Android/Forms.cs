// Stand-in for Xamarin.Forms.Platform.Android (Forms.Init, FormsApplicationActivity): starts Xamarin.Forms on the activity and keeps the loaded Application.
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new Platform.Android.PlatformServices();
            DependencyService.Register<Internals.ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
            DependencyService.Register<Internals.IDeserializer, Platform.Android.Deserializer>();
            Device.SetIdiom(TargetIdiom.Phone);
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : Activity
    {
        /// <summary>The activity that loaded the application last.</summary>
        public static FormsApplicationActivity Current { get; private set; }

        /// <summary>The Application given to LoadApplication last; its MainPage is what the screen shows.</summary>
        public static Xamarin.Forms.Application CurrentApplication { get; private set; }

        /// <summary>Raised after LoadApplication, for the screen to take the application up.</summary>
        public static event Action<Xamarin.Forms.Application> ApplicationLoaded;

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            Current = this;
            CurrentApplication = application;
            ApplicationLoaded?.Invoke(application);
        }
    }
}
