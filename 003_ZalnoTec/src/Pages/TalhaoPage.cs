/*
 * Lists talhoes for the user to choose, from SPP_MEDICOES when Constantes.MODOAPP is the inventory
 * mode and from SPP_PLANTIOS otherwise, each grouped to one row per CD_TALHAO, ID_REGIAO and
 * ID_PROJETO. The search box filters the shown list by LINHATALHAO, and pressing search with an
 * empty box restores the full list. When built with a NovaMedicaoPage, the page narrows the
 * plantios to CD_USO_SOLO values found in that page's list. It then hands the choice back through
 * that page's binding context and a MessagingCenter message before closing the modal. When built
 * without one, it binds the choice to the ObjetivoPage in App.PaginaPadrao and removes itself from
 * the navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalnoTec.Class;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace ZalnoTec.Pages
{

    public class TalhaoPage : PagePadrao
    {
        /// <summary>
        /// Set to the chosen row's CD_PLANTIO just before the CD_PLANTIO_MEDICAO message is sent,
        /// so subscribers can read it from the sender.
        /// </summary>
        public int? CD_PLANTIO { get; set; }
        List<Model.SPP_PLANTIOS> listPlantios { get; set; }
        /// <summary>
        /// Both queries run per instance in field initializers, before either constructor body;
        /// group by keeps one row per CD_TALHAO, ID_REGIAO and ID_PROJETO combination.
        /// </summary>
        List<Model.SPP_MEDICOES> lsMedicoes = App.Database.ExecuteEscalar<Model.SPP_MEDICOES>("select * FROM SPP_MEDICOES group by CD_TALHAO, ID_REGIAO, ID_PROJETO").ToList();
        List<Model.SPP_PLANTIOS> lsPlantios = App.Database.ExecuteEscalar<Model.SPP_PLANTIOS>("select * FROM SPP_PLANTIOS group by CD_TALHAO, ID_REGIAO, ID_PROJETO").ToList();
        List<Model.SPP_MEDICOES> lsMedicoesWhere = new List<Model.SPP_MEDICOES>();
        List<Model.SPP_PLANTIOS> lsPlantiosWhere = new List<Model.SPP_PLANTIOS>();
        ListView listaTalhoes = new ListView();
        public TalhaoPage(NovaMedicaoPage page)
        {
            Talhao(page);
        }

        public TalhaoPage()
        {
            Talhao();
        }

        /// <summary>
        /// Shared setup for both constructors; page decides both the plantio narrowing and which
        /// selection handler is attached.
        /// </summary>
        protected void Talhao(NovaMedicaoPage page = null)
        {
            if (page != null)
            {
                listPlantios = page.listPlantios;
            }
            
            if (listPlantios != null)
            {
                // Keeps only plantios whose CD_USO_SOLO matches some plantio in the
                // NovaMedicaoPage list, sorted ignoring case. Without a page, listPlantios stays
                // null and every grouped plantio is kept. Later searches filter this narrowed
                // list, not the full query result.
                lsPlantios = lsPlantios.Where(a => listPlantios.Any(b => b.CD_USO_SOLO == a.CD_USO_SOLO)).OrderBy(r => r.LINHATALHAO, StringComparer.OrdinalIgnoreCase).ToList();
            }

            lsMedicoesWhere = lsMedicoes;

            #region [Visual]

            eBusca.IsVisible = true;
            eBusca.IsEnabled = true;
            this.Title = Resx.AppResources.selectStand;
            this.textoAjuda = Resx.AppResources.ajudaTalhaoSelecionado;
            this.BackgroundColor = Color.White;
            this.eBusca.Placeholder = $"{Resx.AppResources.search} {Resx.AppResources.stand}";
            this.eBusca.TextChanged += EBusca_TextChanged;
            eBusca.SearchButtonPressed += EBusca_SearchButtonPressed;

            #endregion


            lsMedicoesWhere = lsMedicoes;
            lsPlantiosWhere = lsPlantios;

            // The mode is read again on each use, here and in the handlers, which pick the list
            // and the row type the same way.
            if (Constantes.MODOAPP.Equals(Constantes.MODO_INVENTARIO))
            {
                listaTalhoes.ItemsSource = lsMedicoesWhere;
            }
            else
            {
                listaTalhoes.ItemsSource = lsPlantios;
            }
            listaTalhoes.ItemTemplate = new DataTemplate(typeof(ItemListaCell));

            if (page == null)
            {
                listaTalhoes.ItemSelected += (sender, e) =>
                {
                    if (Constantes.MODOAPP.Equals(Constantes.MODO_INVENTARIO))
                    {
                        Model.SPP_MEDICOES PL = (Model.SPP_MEDICOES)e.SelectedItem;
                        (App.PaginaPadrao as Pages.ObjetivoPage).BindingContext = PL;
                        App.Respondendo.CD_PLANTIO = PL.CD_PLANTIO;
                    }
                    else
                    {
                        Model.SPP_PLANTIOS PL = (Model.SPP_PLANTIOS)e.SelectedItem;
                        (App.PaginaPadrao as Pages.ObjetivoPage).BindingContext = PL;
                        App.Respondendo.CD_PLANTIO = PL.CD_PLANTIO;
                    }

                    // Closes the page by taking it off the navigation stack rather than popping a
                    // modal.
                    this.Navigation.RemovePage(this);
                };
            }

            else
            {
                listaTalhoes.ItemSelected += (sender, e) =>
                {
                    Model.SPP_PLANTIOS PL = (Model.SPP_PLANTIOS)e.SelectedItem;

                    // CD_PLANTIO is assigned before Send so a subscriber reading it from the
                    // sender gets the new code.
                    this.CD_PLANTIO = PL.CD_PLANTIO;

                    MessagingCenter.Send<TalhaoPage>(this, "CD_PLANTIO_MEDICAO");

                    // The NovaMedicaoPage receives the chosen plantio as its binding context
                    // before the modal closes.
                    page.BindingContext = PL;
                    Navigation.PopModalAsync();
                    GC.Collect();
                };
            }

            StackLayout stkLojas = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10, 10), BackgroundColor = Color.White };
            stkLojas.Children.Add(listaTalhoes);
            setConteudo(Title, stkLojas);
        }
        private async void EBusca_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            listaTalhoes.BeginRefresh();

            if (Constantes.MODOAPP.Equals(Constantes.MODO_INVENTARIO))
            {
                // Case-insensitive substring filter; the plantio branch below also re-sorts by
                // LINHATALHAO ignoring case, so text "a1" keeps "A10" and "Ba1" in that order.
                lsMedicoesWhere = lsMedicoes.Where(a => a.LINHATALHAO.ToLower().Contains(eBusca.Text.ToLower())).ToList();
                listaTalhoes.ItemsSource = lsMedicoesWhere;
            }
            else
            {
                lsPlantiosWhere = lsPlantios.Where(a => a.LINHATALHAO.ToLower().Contains(eBusca.Text.ToLower())).OrderBy(r => r.LINHATALHAO, StringComparer.OrdinalIgnoreCase).ToList();
                listaTalhoes.ItemsSource = lsPlantiosWhere;
            }

            listaTalhoes.EndRefresh();

        }

        private async void EBusca_SearchButtonPressed(object sender, EventArgs e)
        {
            // Only an empty box triggers a reset; non-empty searches are already applied by
            // EBusca_TextChanged.
            if (eBusca.Text.Length == 0)
            {
                listaTalhoes.BeginRefresh();
                if (Constantes.MODOAPP.Equals(Constantes.MODO_INVENTARIO))
                {
                    // Restores the lists held since construction; in plantio mode this is still
                    // the narrowed, sorted lsPlantios.
                    listaTalhoes.ItemsSource = lsMedicoes;
                }
                else
                {
                    listaTalhoes.ItemsSource = lsPlantios;
                }
                listaTalhoes.EndRefresh();
            }
        }


        void contScroll_Scrolled(object sender, Xamarin.Forms.ScrolledEventArgs e)
        {
            ScrollView newScroll = sender as ScrollView;
            var x = 375 % e.ScrollX;
            newScroll.TranslationX = x;
        }

        

        protected override bool OnBackButtonPressed()
        {
            // If RemovePage throws, the fallback pops the page as a modal instead. Returning true
            // stops the default back handling.
            try
            {
                this.Navigation.RemovePage(this);
            }
            catch
            {
                Navigation.PopModalAsync();
            }
            return true;
        }

        /// <summary>
        /// Row template: one bold gray LINHATALHAO label in a vertical layout.
        /// </summary>
        public class ItemListaCell : ViewCell
        {
            public ItemListaCell()
            {

                Label lbl1 = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Color.Gray, FontAttributes = FontAttributes.Bold };
                lbl1.SetBinding(Label.TextProperty, "LINHATALHAO");

                StackLayout stLayout = new StackLayout() { Padding = new Thickness(0, 0, 0, 2), Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand}; ;
                stLayout.Children.Add(lbl1);


                this.View = stLayout;
            }
            
            protected override void OnBindingContextChanged()
            {
                // Hands the row's item to the layout so the LINHATALHAO binding resolves against
                // it.
                this.View.BindingContext = this.BindingContext;
                base.OnBindingContextChanged();
            }
        }

    }
}
