/*
 * Lets the user pick a talhao from a modal list loaded from SPP_MEDICOES, with one row per
 * CD_TALHAO. The search box from the base page filters the list by LINHATALHAO, and each change of
 * its text is saved to the device property TALHAO_BUSCA. OnAppearing writes the saved text back
 * into the box, which raises TextChanged and so refilters the list. Choosing a row binds it to the
 * ObjetivoPage held in App.pageModal, stores its CD_PLANTIO in App.Respondendo and closes the
 * modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalnoTec.Class;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace ZalnoTec.Pages
{

    public class TalhaoModalPage : PagePadrao
    {
        
        /// <summary>
        /// Runs once per page instance, before the constructor body; the group by leaves one row
        /// per CD_TALHAO value.
        /// </summary>
        List<Model.SPP_MEDICOES> lsPlantios = App.Database.ExecuteEscalar<Model.SPP_MEDICOES>("select * FROM SPP_MEDICOES group by CD_TALHAO").ToList();
        List<Model.SPP_MEDICOES> lsPlantiosWhere = new List<Model.SPP_MEDICOES>();

        ListView listaTalhoes = new ListView();


        public TalhaoModalPage()
        {
            lsPlantiosWhere = lsPlantios;

            this.Title = Resx.AppResources.selecioneUmTalhao;
            this.BackgroundColor = Color.White;
            eBusca.IsEnabled = true;
            eBusca.IsVisible = true;
            this.eBusca.TextChanged += EBusca_TextChanged;

            lsPlantiosWhere = lsPlantios;
            listaTalhoes.ItemsSource = lsPlantiosWhere;
            listaTalhoes.ItemTemplate = new DataTemplate(typeof(ItemListaCell));
            // The selected row becomes the binding context of the ObjetivoPage behind the modal,
            // so that page shows the chosen talhao, while App.Respondendo.CD_PLANTIO keeps its
            // planting code.
            listaTalhoes.ItemSelected += (sender, e) =>
            {
                Model.SPP_MEDICOES PL = (Model.SPP_MEDICOES)e.SelectedItem;

                (App.pageModal as Pages.ObjetivoPage).BindingContext = PL;
                App.Respondendo.CD_PLANTIO = PL.CD_PLANTIO;

                Navigation.PopModalAsync();
            };

            StackLayout stkLojas = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10, 10) };
            stkLojas.Children.Add(listaTalhoes);
            setConteudo(Title, stkLojas);
        }
        private async void EBusca_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {

            listaTalhoes.BeginRefresh();
                // Case-insensitive substring match: with text "t1", a row with LINHATALHAO
                // "Fazenda T12" stays, and an empty box keeps every row because every string
                // contains the empty string. Filtering always starts again from the full
                // lsPlantios.
                lsPlantiosWhere = lsPlantios.Where(a => a.LINHATALHAO.ToLower().Contains(eBusca.Text.ToLower())).ToList();
                listaTalhoes.ItemsSource = lsPlantiosWhere;
            listaTalhoes.EndRefresh();
            // Saving after each change lets OnAppearing restore the last search the next time the
            // page appears.
            await App.util.SetPropDevice("TALHAO_BUSCA", eBusca.Text);
        }


        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Assigning Text fires EBusca_TextChanged, so the list is refiltered to the saved
            // search; with nothing saved the box is cleared.
            eBusca.Text = App.util.GetPropDevice("TALHAO_BUSCA") != null ? App.util.GetPropDevice("TALHAO_BUSCA").ToString() : "";
        }

        void contScroll_Scrolled(object sender, Xamarin.Forms.ScrolledEventArgs e)
        {
            ScrollView newScroll = sender as ScrollView;
            var x = 375 % e.ScrollX;
            newScroll.TranslationX = x;
        }

        protected override bool OnBackButtonPressed()
        {
            // Closes the modal itself and returns true so the platform does not run its own back
            // navigation.
            Navigation.PopModalAsync();
            return true;
        }

        /// <summary>
        /// Row template: a bold gray LINHATALHAO label with a gray bar 2 units wide on its left.
        /// </summary>
        public class ItemListaCell : ViewCell
        {
            public ItemListaCell()
            {

                Label lbl1 = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Color.Gray, FontAttributes = FontAttributes.Bold };
                lbl1.SetBinding(Label.TextProperty, "LINHATALHAO");

                StackLayout stLayout = new StackLayout() { Padding = new Thickness(0, 0, 0, 2), Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand};
                stLayout.Children.Add(new Label() { BackgroundColor = Color.Gray, WidthRequest = 2, VerticalOptions = LayoutOptions.FillAndExpand });
                stLayout.Children.Add(new StackLayout() { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Children = { lbl1 } });


                this.View = stLayout;
            }

            protected override void OnBindingContextChanged()
            {
                // Passes the row's item to the layout so the LINHATALHAO binding resolves against
                // it.
                this.View.BindingContext = this.BindingContext;
                base.OnBindingContextChanged();
            }
        }

    }
}
