/*
 * Shows a modal list of measurement objectives read from the local database, one row per distinct
 * abbreviation, which the user can narrow by typing in the search entry inherited from PagePadrao.
 * Two fields hold the list state: the full query result and the subset currently bound to the
 * ListView. Picking a row records its code on App.Respondendo, gives the row to the page held in
 * App.pageModal as its binding context, and closes the modal.
 */
using ZalnoTec.Model;
using ZalnoTec.Resx;
using Plugin.Geolocator.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ZalnoTec.Pages
{
    public class OperacaoModalPage : PagePadrao
    {

        /// <summary>
        /// Free-text entry in the top row, next to the label and the "+" button; it is public, so
        /// code outside the page can read it.
        /// </summary>
        public Entry eOperacaoAvulsa;
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var apvm = (SPP_OBJETIVOS_MEDICAO)BindingContext;
        }
        /// <summary>
        /// Runs once per page instance, as a field initializer, before the constructor body runs;
        /// GROUP BY ABREV_OBJETIVO_MEDICAO leaves one row for each abbreviation.
        /// </summary>
        private List<SPP_OBJETIVOS_MEDICAO>lsOperacao = App.Database.ExecuteEscalar<SPP_OBJETIVOS_MEDICAO>(@"select * from SPP_OBJETIVOS_MEDICAO group by ABREV_OBJETIVO_MEDICAO").ToList();

        /// <summary>
        /// Starts as the same list reference as lsOperacao, so the first view shows every row.
        /// </summary>
        private List<SPP_OBJETIVOS_MEDICAO> lsOperacaoWhere = new List<SPP_OBJETIVOS_MEDICAO>();
        private ListView listaOperacao = new ListView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
        public OperacaoModalPage() : base()
        {
            // The title noun depends on the app mode: quality model in quality mode, inventory
            // type in any other mode.
            var objetivoMedicao = Constantes.MODOAPP == Constantes.MODO_QUALIDADE ? AppResources.modeloDeQualidade : AppResources.tipoDeInventario;
            Title = AppResources.selecioneUm + " " + objetivoMedicao;
            BackgroundColor = Color.White;

            eOperacaoAvulsa = new Entry { Placeholder = AppResources.digite, HorizontalOptions = LayoutOptions.FillAndExpand };
            var lbl = new Label { Text = AppResources.operacaoAvulsa, FontSize = 11, VerticalTextAlignment = TextAlignment.Center };
            var btn = new Button { BorderRadius = 5, Text = "+", HorizontalOptions = LayoutOptions.End, HeightRequest = 30 };
            // eBusca belongs to PagePadrao; this handler lets typing in it filter the list.
            eBusca.TextChanged += EBusca_TextChanged;
            lsOperacaoWhere = lsOperacao;
            listaOperacao.ItemsSource = lsOperacaoWhere;
            listaOperacao.ItemTemplate = new DataTemplate(typeof(ItemListaCell));

            // App.pageModal must be an ObjetivoPage, or the cast throws. The code is stored before
            // that page's binding context is replaced, and PopModalAsync is not awaited.
            listaOperacao.ItemSelected += (sender, e) =>
            {
                var a = e.SelectedItem as SPP_OBJETIVOS_MEDICAO;
                App.Respondendo.CD_OBJETIVO_MEDICAO = a.CD_OBJETIVO_MEDICAO;
                ((ObjetivoPage)App.pageModal).BindingContext = a;
                Navigation.PopModalAsync();
            };

            var stackPrincipal = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 10)
            };
            stackPrincipal.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { lbl, eOperacaoAvulsa, btn }
            });

            stackPrincipal.Children.Add(listaOperacao);

            setConteudo(Title, stackPrincipal);
        }

        /// <summary>
        /// Filters only once the text has three or more characters. Shorter text, including
        /// deleting back to two characters, leaves the last filtered list in place. Example: "ab"
        /// changes nothing, while "abc" keeps abbreviations such as "XABCY", because the match
        /// ignores case.
        /// </summary>
        private void EBusca_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (eBusca.Text.Length >= 3)
            {
                listaOperacao.BeginRefresh();
                lsOperacaoWhere = lsOperacao.Where(a => a.ABREV_OBJETIVO_MEDICAO.ToLower().Contains(eBusca.Text.ToLower())).ToList();
                listaOperacao.ItemsSource = lsOperacaoWhere;
                listaOperacao.EndRefresh();
            }
        }

        void contScroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            var t = 375 % e.ScrollX;
            var content = (ScrollView)sender;
            content.TranslationX = t;
        }
        /// <summary>
        /// Closes the modal directly and returns true, so the platform's default back handling does
        /// not run as well.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopModalAsync();
            return true;
        }

        /// <summary>
        /// Row template: one gray label bound to ABREV_OBJETIVO_MEDICAO of the row's item.
        /// </summary>
        public class ItemListaCell : ViewCell
        {
            public ItemListaCell()
            {


                var Abrev = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Color.Gray };

                Abrev.SetBinding(Label.TextProperty, "ABREV_OBJETIVO_MEDICAO");

                var itemFrame = new StackLayout
                {
                    Padding = new Thickness(0, 0, 0, 2),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { Abrev }
                };

                View = itemFrame;

            }
        }

    }
}
