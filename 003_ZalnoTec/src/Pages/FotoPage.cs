/*
 * Shows one image inside an ImageZoom sized to 90% of the main page. It keeps the plot id, the
 * level flag and the photo list only so it can rebuild the gallery when the user presses back.
 * Pressing back opens a new GaleriaModalFoto modal from those values instead of popping this page.
 */
using ZalnoTec.Custom;
using System.Collections.Generic;
using Xamarin.Forms;
using ZalnoTec.Dependencias;

namespace ZalnoTec.Pages
{
    class FotoPage : PagePadrao
    {
        ImageZoom imageZoom;

        string parcela;
        bool nivelImagem;
        List<ArquivoFoto> listFotos;

        #region construtora
        public FotoPage(Image image, string parcela, bool nivelImagem, List<ArquivoFoto> listFotos)
        {
            this.parcela = parcela;
            this.nivelImagem = nivelImagem;
            this.listFotos = listFotos;

            // The size is read from MainPage once, at construction time. For example, a 800x480
            // main page gives a 720x432 request.
            imageZoom = new ImageZoom
            {
                Content = image,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 5, 0, 0),
                HeightRequest = Application.Current.MainPage.Height * .9,
                WidthRequest = Application.Current.MainPage.Width * .9,
            };

            setConteudo("Visualizar foto", imageZoom, null);
            eBusca.IsVisible = false;
        }
        #endregion

        #region metodos

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Pushes a fresh gallery on top of this page instead of popping it. The passed list lets
        /// that gallery skip its disk filter. Returning true stops the default back handling.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PushModalAsync(new GaleriaModalFoto(parcela, nivelImagem, listFotos));
            return true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        #endregion
    }
}
