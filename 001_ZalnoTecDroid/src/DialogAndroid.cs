/*
 * Shows one Android progress dialog on behalf of shared Xamarin.Forms code, replacing any dialog
 * that is already visible. Each showMessage overload hides the current dialog before creating a
 * new one in pd. hideMessage and changeMessage then act on that one instance.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ZalnoTec.Dependencias;
using Xamarin.Forms;
using ZalnoTec.Resx;
using ZalnoTec.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(ZalnoTec.Droid.DialogAndroid))]
namespace ZalnoTec.Droid
{
    public class DialogAndroid:iDialog
    {
        /// <summary>
        /// The dialog shown most recently; every other method works on this instance.
        /// </summary>
        ProgressDialog pd;


        public void showMessage(string title, string message, EventHandler onCancel)
        {

            //Esconde qualquer outra tela.
            if (this.pd != null && this.pd.IsShowing)
            {
                this.hideMessage();
            }



            // The Cancelar button passes its click arguments to the caller's handler first and
            // then hides the dialog.
            EventHandler<DialogClickEventArgs> dialoCancel = (sender, args) =>
            {
                onCancel(this,args);           
                this.hideMessage();
            };
            this.pd = new ProgressDialog(Xamarin.Forms.Forms.Context);
           
            pd.SetMessage(message);
            pd.SetTitle(title);
            // Back and outside taps cannot close it, so the button is the only way out.
            pd.SetCancelable(false);
            pd.SetButton("Cancelar", dialoCancel);
            pd.Show();

        }

        public void showMessage(string title, string message)
        {

            if (this.pd != null && this.pd.IsShowing)
            {
                this.hideMessage();
            }

            this.pd = ProgressDialog.Show(Xamarin.Forms.Forms.Context, title,message,indeterminate:false,cancelable:false);
        }

        public void showMessage()
        {

            //Esconde qualquer outra tela.
            if (this.pd != null && this.pd.IsShowing)
            {
                this.hideMessage();
            }

            // This overload uses a fixed title and a localized wait message from the app
            // resources.
            this.pd = ProgressDialog.Show(Xamarin.Forms.Forms.Context, "Carregando", AppResources.plzWait_Config, indeterminate: false, cancelable: false);

        }

        public void hideMessage()
        {
            this.pd.Hide();
        }

        public void changeMessage(string message)
        {
            // The text is changed only while the dialog is visible.
            if (!this.pd.IsShowing)
                return;

            this.pd.SetMessage(message);
        }


    }
}
