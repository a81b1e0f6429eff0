/*
 * A base content page that gives a toolbar menu button, help and wizard popups, and a standard
 * layout. The constructor creates the menu item, search bar and helper. setConteudo then wraps a
 * caller's layout under a coloured header row with a back button, a tappable title and optional
 * extra buttons, followed by the search bar, and finally calls App.LoadPage. Back navigation,
 * whether from the header button or the device, removes the page from the navigation stack and
 * falls back to a pop if that throws.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xamarin.Forms;
using ZalnoTec.Class;

namespace ZalnoTec
{
    [KnownType("LoginPage")]
    [KnownType("TalhaoPage")]
    [KnownType("OperacaoPage")]
    [KnownType("HomePage")]
    [KnownType("HomePage")]
    public class PagePadrao : ContentPage
    {
        public String textoWizard;
        public String textoAjuda;
        public ToolbarItem btnMenu;
        public Label lbTitulo;
        public Util util;
        public SearchBar eBusca;

        public PagePadrao()
        {
            // Starts as empty rather than null, so tapping the title shows nothing until a
            // subclass or caller sets help text.
            this.textoAjuda = "";
            util = new Util();
            this.eBusca = new SearchBar { Placeholder = Resx.AppResources.search, HeightRequest = 40 };

            NavigationPage.SetHasNavigationBar(this, true);

            this.Padding = 10;
            this.BackgroundColor = Color.White;
            // Casts App.Navegador.Parent to MasterDetailPage on every tap, so the toggle only
            // works while the navigator sits inside one. If the current master is not a MenuPage,
            // it is swapped for App.MenuPadrao before IsPresented is flipped.
            this.btnMenu = new ToolbarItem("Menu", "btnmenu.png", () =>
            {
                if (((MasterDetailPage)(App.Navegador.Parent)).Master.GetType() != typeof(ZalnoTec.Pages.MenuPage))
                    ((MasterDetailPage)(App.Navegador.Parent)).Master = App.MenuPadrao;
                ((MasterDetailPage)(App.Navegador.Parent)).IsPresented = !((MasterDetailPage)(App.Navegador.Parent)).IsPresented;
            }, ToolbarItemOrder.Default, 0);
            this.ToolbarItems.Add(this.btnMenu);
        }

        /// <summary>
        /// Replaces the page Content with a vertical stack of header row, search bar and the given
        /// layout, with no padding or spacing. The extra buttons in botoes are appended after the
        /// title in their list order.
        /// </summary>
        public void setConteudo(String titulo, Layout conteudo, List<Button> botoes = null)
        {
            this.Title = "";
            Button btnVoltar = new Button()
            {
                Image = (FileImageSource)ImageSource.FromFile("btnvoltar.png")
            };
            btnVoltar.BackgroundColor = Color.FromHex("5FA078");
            btnVoltar.TextColor = Color.White;
            btnVoltar.BorderRadius = 5;
            btnVoltar.HeightRequest = 42.0;

            AbsoluteLayout tpTopo = new AbsoluteLayout();
            tpTopo.HeightRequest = 60;
            tpTopo.BackgroundColor = Color.FromHex("89c765");
            tpTopo.VerticalOptions = LayoutOptions.Start;

            Image img = new Image()
            {
                Source = ImageSource.FromFile("bg_topo.png"),
                Aspect = Aspect.Fill,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.FromHex("20341A")
            };

            StackLayout spTopo = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start
            };

            AbsoluteLayout.SetLayoutFlags(spTopo, AbsoluteLayoutFlags.PositionProportional);
            // Position-proportional flags make x=0 and y=0.05 fractions of the free space, while
            // the size stays automatic.
            AbsoluteLayout.SetLayoutBounds(spTopo, new Rectangle(0, 0.05, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutFlags(img, AbsoluteLayoutFlags.None);
            // With no flags every value is absolute: the image sits at the origin, with automatic
            // width and a fixed height of 60.
            AbsoluteLayout.SetLayoutBounds(img, new Rectangle(0, 0, AbsoluteLayout.AutoSize, 60));

            tpTopo.Children.Add(img);
            tpTopo.Children.Add(spTopo);

            StackLayout layHeader = new StackLayout();
            layHeader.IsVisible = !App.isWizard;

            this.lbTitulo = new Label
            {
                Text = titulo,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                FontSize = 20.0,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HeightRequest = 40,
                FontFamily = "Droid Sans Mono"
            };
            // Tapping the title runs the same handler as a help button, showing textoAjuda when it
            // has text.
            this.lbTitulo.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { BtnTitulo_Clicked(null, null); }) });

            StackLayout sp2Topo = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("6E9DDF"),
                Opacity = 100
            };
            sp2Topo.Children.Add(btnVoltar);
            sp2Topo.Children.Add(lbTitulo);

            btnVoltar.Clicked += BtnVoltar_Clicked;
            if (botoes != null)
                foreach (Button b in botoes)
                    sp2Topo.Children.Add(b);

            // Only an exact empty string hides the header row; a null title is not equal to "" and
            // keeps the row visible.
            sp2Topo.IsVisible = (titulo != "");

            // Copies the title label's own visibility rather than the header row's, so an empty
            // title hides the row but not the search bar.
            this.eBusca.IsVisible = this.lbTitulo.IsVisible;

            // Overrides the padding of 10 set in the constructor, so the content runs edge to
            // edge.
            this.Padding = new Thickness(0, 0);

            StackLayout boxInicial = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0),
                Spacing = 0
            };

            StackLayout sp3Topo = new StackLayout()
            {
                Padding = new Thickness(0, 0),
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            sp3Topo.Children.Add(sp2Topo);
            sp3Topo.Children.Add(this.eBusca);
            sp3Topo.Children.Add(conteudo);
            boxInicial.Children.Add(sp3Topo);

            this.Content = boxInicial;

            App.LoadPage();
        }

        void BtnVoltar_Clicked(object sender, EventArgs e)
        {
            // Routes the header back button through the same override the device back button uses.
            this.OnBackButtonPressed();
        }

        void BtnTitulo_Clicked(object sender, EventArgs e)
        {
            if (!textoAjuda.isEmptyOrNull())
                DisplayAlert("Ajuda", textoAjuda, "Obrigado pela ajuda!");
        }

        public void showTextoWizard()
        {
            // Shows the step text only in wizard mode and only when text is present. DisplayAlert
            // is not awaited, so the method returns before the dialog closes.
            if(App.isWizard && !textoWizard.isEmptyOrNull())
            {
                DisplayAlert("Passo a Passo", textoWizard, "Continuar");
            }
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the platform does not also run its
        /// default navigation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                // If removing the page from the stack throws, the catch falls back to an animated
                // PopAsync, which is started but not awaited.
                this.Navigation.RemovePage(this);
                
            }
            catch (Exception) {
                this.Navigation.PopAsync(true);
                
            }
           
            
            return true;
        }

    }
}
