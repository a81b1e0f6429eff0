// Stands in for the Acr.UserDialogs package (Android): the loading text and the progress dialog
// are lines on the text screen while they are shown.
using System;
using System.Collections.Generic;
using Android.App;
using Xamarin.Forms.Platform.Android;

namespace Acr.UserDialogs
{
    public class ProgressDialogConfig
    {
        public string Title { get; set; }
        public bool IsDeterministic { get; set; }
    }

    public interface IProgressDialog
    {
        int PercentComplete { get; set; }
        void Show();
        void Hide();
    }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        string loading;
        ProgressDialog progress;

        UserDialogs()
        {
            Screen.Overlays.Add(Lines);
        }

        /// <summary>The dialogs belong to the activity; the screen is the app's only window.</summary>
        public static void Init(Func<Activity> topActivity)
        {
        }

        public void ShowLoading(string title) => loading = title ?? "";

        public void HideLoading() => loading = null;

        public IProgressDialog Progress(ProgressDialogConfig config) => new ProgressDialog(this, config.Title);

        IEnumerable<string> Lines()
        {
            if (loading != null) yield return "(loading) " + loading;
            if (progress != null) yield return "(progress) " + progress.Title + ": " + progress.PercentComplete + "%";
        }

        class ProgressDialog : IProgressDialog
        {
            readonly UserDialogs owner;

            public ProgressDialog(UserDialogs owner, string title)
            {
                this.owner = owner;
                Title = title;
            }

            public string Title { get; }
            public int PercentComplete { get; set; }

            public void Show() => owner.progress = this;

            public void Hide()
            {
                if (owner.progress == this)
                    owner.progress = null;
            }
        }
    }
}
