/*
 * Lists, on a pushed page, only those measurement objectives that have at least one row in
 * SPP_MEDICOES, one per abbreviation, with the same three-character search filter as the modal
 * variant. Choosing a row sets the binding context of the ObjetivoPage held in App.PaginaPadrao
 * and records the row's code on App.Respondendo. The button handler instead builds an
 * SPP_ASSOC_PRESC_OPER from the typed text and passes that to the same page. Both paths take this
 * page off the navigation stack with RemovePage instead of a pop.
 */
using Acr.UserDialogs;
using ZalnoTec.Model;
using ZalnoTec.Resx;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ZalnoTec.Pages
{
    public class OperacaoPage : PagePadrao
    {
        public Entry eOperacaoAvulsa;
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var pl = (SPP_PLANTIOS)BindingContext;
        }
        /// <summary>
        /// The correlated EXISTS keeps an objective only when some SPP_MEDICOES row carries its
        /// CD_OBJETIVO_MEDICAO, so objectives with no measurements never appear. The query runs
        /// once, as a field initializer, before the constructor.
        /// </summary>
        private List<SPP_OBJETIVOS_MEDICAO> lsOperacao = App.Database.ExecuteEscalar<SPP_OBJETIVOS_MEDICAO>(@"select * from SPP_OBJETIVOS_MEDICAO 
                                                                                                      WHERE EXISTS(SELECT NULL FROM SPP_MEDICOES X 
                                                                                                                    WHERE X.CD_OBJETIVO_MEDICAO = SPP_OBJETIVOS_MEDICAO.CD_OBJETIVO_MEDICAO) 
                                                                                                        group by ABREV_OBJETIVO_MEDICAO").ToList();
        private List<SPP_OBJETIVOS_MEDICAO> lsOperacaoWhere = new List<SPP_OBJETIVOS_MEDICAO>();
        private ListView listaOperacao = new ListView();
        public OperacaoPage() : base()
        {
            // Same mode-based title as the modal variant, but built from different resource keys.
            var objetivoMedicao = Constantes.MODOAPP == Constantes.MODO_QUALIDADE ? AppResources.qualityModel : AppResources.typeOfInventory;
            Title = AppResources.selectBy+" " + objetivoMedicao;
            BackgroundColor = Color.White;

            eOperacaoAvulsa = new Entry { Placeholder = "Digite", HorizontalOptions = LayoutOptions.FillAndExpand };
            var btn = new Button { BorderRadius = 5, Text = "+", HorizontalOptions = LayoutOptions.End, HeightRequest = 30 };
            btn.Clicked += BtnOperacaoAvulsa_Clicked;
            eBusca.TextChanged += EBusca_TextChanged;
            lsOperacaoWhere = lsOperacao;
            listaOperacao.ItemsSource = lsOperacaoWhere;
            listaOperacao.ItemTemplate = new DataTemplate(typeof(ItemListaCell));

            // App.PaginaPadrao must be an ObjetivoPage, or the cast throws. Here the binding
            // context is set before the code is stored, the reverse of the modal variant.
            // RemovePage drops this page from the stack with no awaited pop.
            listaOperacao.ItemSelected += (sender, e) =>
            {
                var a = e.SelectedItem as SPP_OBJETIVOS_MEDICAO;
                ((ObjetivoPage)App.PaginaPadrao).BindingContext = a;
                App.Respondendo.CD_OBJETIVO_MEDICAO = a.CD_OBJETIVO_MEDICAO;

                Navigation.RemovePage(this);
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
                Children = { new Label { Text = AppResources.singleOperation+":", FontSize = 11, VerticalTextAlignment = TextAlignment.Center} }
            });

            stackPrincipal.Children.Add(listaOperacao);

            setConteudo(Title, stackPrincipal);
        }

        /// <summary>
        /// Builds an operation with CD_OPERACAO -1 and the entry's text, taken as it is, as its
        /// abbreviation. ObjetivoPage then receives an SPP_ASSOC_PRESC_OPER, not the
        /// SPP_OBJETIVOS_MEDICAO that the list path gives it, so its bindings must work with both
        /// types. App.Respondendo is not changed on this path.
        /// </summary>
        private void BtnOperacaoAvulsa_Clicked(object sender, EventArgs e)
        {
            var operacaoAvulsa = new SPP_ASSOC_PRESC_OPER { CD_OPERACAO = -1, ABREV_OPERACAO = eOperacaoAvulsa.Text };
            ((ObjetivoPage)App.PaginaPadrao).BindingContext = operacaoAvulsa;
            Navigation.RemovePage(this);
            
        }

        /// <summary>
        /// Case-insensitive substring filter that acts only at three or more characters. Example:
        /// "med" keeps "MEDIÇÃO" and "PREMED", while "me" leaves the current list as it is.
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
        /// Row template: a yellow bar on the left, then a column with the abbreviation above a
        /// small line made of the "code :" caption and a second label.
        /// </summary>
        public class ItemListaCell : ViewCell
        {
            public ItemListaCell()
            {


                var Abrev = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Color.Gray };

                Abrev.SetBinding(Label.TextProperty, "ABREV_OBJETIVO_MEDICAO");

                var cod = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Color.Gray };

                // The second label is bound to the same ABREV_OBJETIVO_MEDICAO property as the
                // first one.
                cod.SetBinding(Label.TextProperty, "ABREV_OBJETIVO_MEDICAO");
                // A Label with only a background color and a width of 2 draws the colored left
                // edge of each row.
                var Borda = new Label { BackgroundColor = Color.Yellow, WidthRequest = 2, VerticalOptions = LayoutOptions.FillAndExpand };
                var itemFrame = new StackLayout
                {
                    Padding = new Thickness(0, 0, 0, 2),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = {Borda, new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children = {
                            Abrev,
                        new StackLayout {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Children = {new Label{ FontSize=9, Text= AppResources.codigo+" :", VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.CenterAndExpand},cod }
                        } } } }
                };

                View = itemFrame;

            }
        }
    }

}
