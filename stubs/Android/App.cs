// Stand-in for Mono.Android (Android.App): application, activities and their launch, dialogs and notifications on the console.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataHost { get; set; }
        public string DataScheme { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    public class Application : Context
    {
        static Application current;
        readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        public Application(IntPtr javaReference, Runtime.JniHandleOwnership transfer)
        {
            current = this;
        }

        /// <summary>
        /// When no Application has been constructed yet, this stub creates one on first access. On
        /// Android the application object already exists.
        /// </summary>
        public static Context Context => current ?? new Application(IntPtr.Zero, Runtime.JniHandleOwnership.DoNotTransfer);

        internal static IEnumerable<IActivityLifecycleCallbacks> Callbacks => ((Application)Context).callbacks.ToArray();

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Add(callback);

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Remove(callback);

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public class Activity : Context
    {
        static Activity pendingActivity;
        static int pendingRequestCode;

        ActionBar actionBar;
        Window window;

        public Intent Intent { get; set; }
        public ActionBar ActionBar => actionBar ??= new ActionBar();
        public Window Window => window ??= new Window(this);

        /// <summary>The other app answers the pending request: text is its Intent.ExtraText (Result.Ok), null cancels it.</summary>
        public static void AnswerPendingResult(string text)
        {
            var activity = pendingActivity;
            pendingActivity = null;
            if (text == null)
                activity?.OnActivityResult(pendingRequestCode, Result.Canceled, null);
            else
                activity?.OnActivityResult(pendingRequestCode, Result.Ok, new Intent().PutExtra(Intent.ExtraText, text));
        }

        internal static void Launch(Type type, Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.OnCreate(null);
            foreach (var callback in Application.Callbacks)
                callback.OnActivityStarted(activity);
            foreach (var callback in Application.Callbacks)
                callback.OnActivityResumed(activity);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            foreach (var callback in Application.Callbacks)
                callback.OnActivityCreated(this, savedInstanceState);
        }

        /// <summary>
        /// This stub launches nothing: it prints the intent and records this activity as pending.
        /// OnActivityResult runs only when AnswerPendingResult is called, while Android starts the
        /// target activity and returns its result itself.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Console.WriteLine("StartActivityForResult " + requestCode + ": " + intent);
            pendingActivity = this;
            pendingRequestCode = requestCode;
        }

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnBackPressed()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }

    public class ActionBar
    {
        public void SetIcon(int resId)
        {
        }
    }

    public class ProgressDialog
    {
        string title;
        string message;

        public ProgressDialog(Context context)
        {
        }

        public bool IsShowing { get; private set; }

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate, bool cancelable)
        {
            var dialog = new ProgressDialog(context);
            dialog.SetTitle(title);
            dialog.SetMessage(message);
            dialog.SetCancelable(cancelable);
            dialog.Show();
            return dialog;
        }

        public void SetTitle(string title) => this.title = title;

        public void SetMessage(string message)
        {
            this.message = message;
            if (IsShowing)
                Console.WriteLine("ProgressDialog: " + message);
        }

        public void SetCancelable(bool flag)
        {
        }

        /// <summary>
        /// The handler is ignored here, so it is never called, whereas Android invokes it when the
        /// button is tapped.
        /// </summary>
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
        {
        }

        public void Show()
        {
            IsShowing = true;
            Console.WriteLine("ProgressDialog: " + title + " - " + message);
        }

        public void Hide() => IsShowing = false;
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
        Lights = 4
    }

    public class Notification
    {
        internal string Title;
        internal string Text;

        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            /// <summary>
            /// These four setters ignore their arguments in this stub; Build keeps only the title
            /// and the text.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent intent) => this;
            public Builder SetDefaults(NotificationDefaults defaults) => this;
            public Builder SetSmallIcon(int icon) => this;

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Notification Build() => notification;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// This stub prints the title and text and ignores id, so a second notice with the same id
        /// does not replace the first as it does on Android.
        /// </summary>
        public void Notify(int id, Notification notification) => Console.WriteLine("Notification: " + notification.Title + " - " + notification.Text);
    }

    [Flags]
    public enum PendingIntentFlags
    {
        CancelCurrent = 0x10000000
    }

    public class PendingIntent
    {
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent();
    }
}
