/*
 * Shows a blank white page titled "Enviar Dados". On Android, it pops itself off the navigation
 * stack without animation as soon as it appears, then asks the system to open a geo: URI in a map
 * app.
 */
using System;
using Xamarin.Forms;

namespace ZalnoTec.Pages
{
    public class AbrirMapaPage : PagePadrao
    {
        public AbrirMapaPage() : base() {
            this.BackgroundColor = Color.White;

            StackLayout st = new StackLayout
            {
                Padding = new Thickness(10, 10),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };

            this.setConteudo("Enviar Dados", st);
        }

        protected async override void OnAppearing() {
            if (Device.OS == TargetPlatform.Android) {
                // The pop is not awaited, so the map URI is opened without waiting for it to
                // finish.
                this.Navigation.PopAsync(false);
                Device.OpenUri(new System.Uri("geo:0,0?q=394+Pacific+Ave+San+Francisco+CA"));
            }
        }
    }
}
