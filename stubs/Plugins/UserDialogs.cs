// Stands in for the Acr.UserDialogs package (Android): the loading text and the progress dialog.
// What they show is kept here (LoadingText, CurrentProgress) and Changed tells the screen.
using System;
using Android.App;

namespace Acr.UserDialogs
{
    public class ProgressDialogConfig
    {
        public string Title { get; set; }
        public bool IsDeterministic { get; set; }
    }

    public interface IProgressDialog
    {
        string Title { get; }
        int PercentComplete { get; set; }
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        /// <summary>The activity the dialogs belong to, as given to Init.</summary>
        public static Func<Activity> TopActivity { get; private set; }

        /// <summary>The loading text on screen, null when none.</summary>
        public string LoadingText { get; private set; }

        /// <summary>The progress dialog on screen, null when none.</summary>
        public IProgressDialog CurrentProgress { get; private set; }

        /// <summary>Raised when what the dialogs show changes.</summary>
        public event EventHandler Changed;

        public static void Init(Func<Activity> topActivity)
        {
            TopActivity = topActivity;
        }

        public void ShowLoading(string title)
        {
            LoadingText = title ?? "";
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void HideLoading()
        {
            LoadingText = null;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public IProgressDialog Progress(ProgressDialogConfig config)
        {
            return new ProgressDialog(this, config);
        }

        class ProgressDialog : IProgressDialog
        {
            readonly UserDialogs owner;
            int percent;

            public ProgressDialog(UserDialogs owner, ProgressDialogConfig config)
            {
                this.owner = owner;
                Title = config.Title;
            }

            public string Title { get; }
            public bool IsShowing { get; private set; }

            public int PercentComplete
            {
                get { return percent; }
                set { percent = Math.Clamp(value, 0, 100); owner.Changed?.Invoke(owner, EventArgs.Empty); }
            }

            public void Show()
            {
                IsShowing = true;
                owner.CurrentProgress = this;
                owner.Changed?.Invoke(owner, EventArgs.Empty);
            }

            public void Hide()
            {
                IsShowing = false;
                if (owner.CurrentProgress == this)
                    owner.CurrentProgress = null;
                owner.Changed?.Invoke(owner, EventArgs.Empty);
            }
        }
    }
}
