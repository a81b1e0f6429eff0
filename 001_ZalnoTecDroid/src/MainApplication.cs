/*
 * Android application class that keeps the current-activity plugin pointed at the activity in use.
 * It registers itself for activity lifecycle callbacks in OnCreate and unregisters in OnTerminate.
 * When an activity is created, started or resumed, it stores that activity in CrossCurrentActivity
 * so that other plugins can reach it. The remaining callbacks do nothing.
 */
using ZalnoTec.Droid.wsHub;
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Plugin.CurrentActivity;
using ZalnoTec.Dependencias;
using Xamarin.Forms;
using Plugin.Permissions;
using Acr.UserDialogs;

namespace ZalnoTec.Droid
{
    [global::Android.App.Application]
    public class MainApplication: global::Android.App.Application, global::Android.App.Application.IActivityLifecycleCallbacks
    {
    
        /// <summary>
        /// Xamarin.Android uses this constructor, which takes a JNI handle and an ownership flag,
        /// to create the managed object for the native application.
        /// </summary>
        public MainApplication(IntPtr handle, global::Android.Runtime.JniHandleOwnership transer) : base(handle, transer)
        {
          

        }
        public override void OnCreate()
        {
            base.OnCreate();
            // Registering here, before any activity starts, means the first activity's creation is
            // already caught.
            this.RegisterActivityLifecycleCallbacks(this);
        }
        public override void OnTerminate()
        {
            base.OnTerminate();

            this.UnregisterActivityLifecycleCallbacks(this);
        }
        public void OnActivityCreated(global::Android.App.Activity activity, global::Android.OS.Bundle savedInstanceState)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(global::Android.App.Activity activity)
        {
          
        }

        public void OnActivityPaused(global::Android.App.Activity activity)
        {
           
        }

        /// <summary>
        /// Resuming sets it again, so going back to an earlier activity makes that activity current
        /// once more.
        /// </summary>
        public void OnActivityResumed(global::Android.App.Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(global::Android.App.Activity activity, global::Android.OS.Bundle outState)
        {
            
        }

        public void OnActivityStarted(global::Android.App.Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(global::Android.App.Activity activity)
        {
            
        }
    }
}
