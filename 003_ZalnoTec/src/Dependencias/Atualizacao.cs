/*
 * Checks a server for a newer build of the app and, if the user agrees, downloads it and passes
 * the bytes to a platform-specific updater. ProcurarAtualizacao shows a spinner and asks the hub
 * for the latest version. It compares that with the local version read through IAtualizador, then
 * either offers the update or says the app is current; a failed lookup shows a connection alert.
 * PerformUpdate then shows a determinate progress dialog, which the hub advances through this
 * class's Report method.
 */
using System;
using System.Threading.Tasks;
using GalbeVan;
using GalbeVan.Control.Hub;
using Xamarin.Forms;
using Acr.UserDialogs;
using ZalnoTec.Resx;
using GalbeVan.Model.Hub.SOAP;

namespace ZalnoTec.Dependencias
{
    /// <summary>
    /// Implementing IProgress&lt;decimal&gt; lets the instance itself be handed to BaixarAplicativo
    /// as the download progress sink.
    /// </summary>
    public class Atualizacao : IProgress<decimal>
    {
        DratevikHub Hub;
        int codEmpresa;

        Page context;

        IProgressDialog loadingDialog;

        internal async void ProcurarAtualizacao(Page _context)
        {
            // Stored first because InformaNovaVersao and every error path show their alerts on
            // this page.
            context = _context;

            showLoadingDialog();

            Hub = new DratevikHub(Constantes.SERVER_URL_VALUE);
            codEmpresa = Convert.ToInt32(Constantes.COMPANY_CODE);
            try
            {
                var versaoServidor = await Hub.ObtemUltimaVersao(Constantes.androidPackageName, codEmpresa);

                hideLoadingDialog();

                // A true result from ComparaVersoes leads to the update prompt, false to the
                // up-to-date message.
                if (Util.ComparaVersoes(versaoServidor, getVersaoLocal()))
                {
                    InformaNovaVersao();
                }
                else
                {
                    await context.DisplayAlert(AppResources.title_appUpdated, AppResources.appUpdated, AppResources.ok);
                }
            }
            catch (Exception)
            {
                // The exception may arrive before the hide above ran, so the spinner is closed
                // here too.
                hideLoadingDialog();
                await context.DisplayAlert(AppResources.alert, AppResources.errorInternetConnection, AppResources.ok);
            }
        }

        /// <summary>
        /// Being async void, the caller does not wait for the user's answer, so errors from
        /// PerformUpdate must be caught here.
        /// </summary>
        private async void InformaNovaVersao()
        {
            bool resultado = await context.DisplayAlert(AppResources.title_newVersionAvailable, AppResources.newVersionAvailable, AppResources.yes, AppResources.cancel);
            if (resultado)
            {
                try
                {
                    await PerformUpdate();
                }
                catch (Exception e)
                {
                    hideLoadingDialog();
                    await context.DisplayAlert(AppResources.error, e.Message, AppResources.ok);
                }
            }
        }

        private async Task PerformUpdate()
        {
            try
            {
                var config = new ProgressDialogConfig
                {
                    Title = AppResources.downloading,
                    IsDeterministic = true
                };
                loadingDialog = UserDialogs.Instance.Progress(config);
                loadingDialog.PercentComplete = 0;
                loadingDialog.Show();

                IAtualizador atualizador = DependencyService.Get<IAtualizador>(DependencyFetchTarget.GlobalInstance);

                // Passing this makes the hub report progress through Report, which moves the
                // dialog created above.
                Byte[] bytes = await Hub.BaixarAplicativo(Constantes.androidPackageName, codEmpresa, null, this);

                await atualizador.atualizaApp(bytes);
            }
            finally
            {
                // Runs even when the download or install throws, so the progress dialog never
                // stays open.
                loadingDialog.Hide();
            }
        }

        private RetornoVersao getVersaoLocal()
        {
            IAtualizador atualizador = DependencyService.Get<IAtualizador>(DependencyFetchTarget.GlobalInstance);
            return new RetornoVersao
            {
                DcrVersao = atualizador.GetDcrVersion(),
                numVersao = atualizador.GetNumberVersion()
            };
        }

        private void showLoadingDialog()
        {
            UserDialogs.Instance.ShowLoading(AppResources.loading);
        }

        private void hideLoadingDialog()
        {
            UserDialogs.Instance.HideLoading();
        }

        public void Report(decimal value)
        {
            // Report may be called from the download's thread, so the dialog change is marshalled
            // to the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // The value is used directly as a percentage and rounded to an int, e.g. 42.6
                // becomes 43.
                loadingDialog.PercentComplete = (int)Math.Round(value);
            });
        }
    }
}
