/*
 * Shows a modal menu of four buttons that each pick how the page held in App.pageModal groups its
 * data. A click stores the chosen ObjetivoPage.TipoAgrupamento as that page's BindingContext and
 * then closes the modal. The hardware back button closes the modal without changing anything.
 * App.pageModal must hold an ObjetivoPage whenever a button is clicked.
 */
using ZalnoTec.Class;
using ZalnoTec.Custom;
using System;
using Xamarin.Forms;

namespace ZalnoTec.Pages
{
    public class FiltroModalPage : PagePadrao
    {

        #region contrutora
        public FiltroModalPage()
        {
            var btnTalhao = new Button
            {
                Text = Resx.AppResources.talhao,
                BorderRadius = 10,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            // The cast throws InvalidCastException if App.pageModal holds anything other than an
            // ObjetivoPage. The grouping is assigned before the pop, so it is already set when the
            // modal closes.
            btnTalhao.Clicked += async (sender, e) =>
            {
                ((ObjetivoPage)App.pageModal).BindingContext = ObjetivoPage.TipoAgrupamento.Talhao;
                await Navigation.PopModalAsync(true);
            };

            var btnOperacao = new Button
            {
                Text = Resx.AppResources.operacao,
                BorderRadius = 10,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            btnOperacao.Clicked += async (sender, e) =>
            {
                ((ObjetivoPage)App.pageModal).BindingContext = ObjetivoPage.TipoAgrupamento.Operacao;
                await Navigation.PopModalAsync(true);
            };


            var btnOrdemServico = new Button
            {
                Text = Resx.AppResources.ordemDeServico,
                BorderRadius = 10,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            btnOrdemServico.Clicked += async (sender, e) =>
            {
                ((ObjetivoPage)App.pageModal).BindingContext = ObjetivoPage.TipoAgrupamento.OrdemServico;
                await Navigation.PopModalAsync(true);
            };

            var btnVariedade = new Button
            {
                Text = Resx.AppResources.fornecedor,
                BorderRadius = 10,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            // This button's label is the fornecedor resource, and it selects
            // TipoAgrupamento.Fornecedor.
            btnVariedade.Clicked += async (sender, e) =>
            {
                ((ObjetivoPage)App.pageModal).BindingContext = ObjetivoPage.TipoAgrupamento.Fornecedor;
                await Navigation.PopModalAsync(true);
            };

            // The Children order sets the on-screen order, which differs from the order of
            // creation: Talhao, OrdemServico, the Fornecedor button, then Operacao.
            var barLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(10, 10),
                BackgroundColor = Color.FromRgb(255, 255, 255),
                Children = { btnTalhao, btnOrdemServico, btnVariedade, btnOperacao}                
            };

            // The page is white at alpha 0.82, behind an opaque white button panel.
            BackgroundColor = Color.FromRgba(255, 255, 255, 0.82);
            // Empty title, and null for the extra button list, so only the four grouping buttons
            // appear.
            setConteudo("", barLayout, null);
            eBusca.IsVisible = false;
        }

        #endregion

        /// <summary>
        /// Returning true marks the back press as handled, so the default back handling does not
        /// run. The pop is started but not awaited.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopModalAsync(true);
            return true;
        }

        public class Item
        {
            public string Texto { get; set; }

            public ObjetivoPage.TipoAgrupamento tipo { get; set; }
        }


    }
}
