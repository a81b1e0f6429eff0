/*
 * Builds the home screen: a white page whose content is an empty horizontal StackLayout, passed to
 * setConteudo under the start-page title with no extra buttons.
 */
using Xamarin.Forms;
using ZalnoTec.Class;

namespace ZalnoTec.Pages
{
    public class HomePage : PagePadrao
    {
        #region Métodos 

        public HomePage()
        {

            BackgroundColor = Color.White;

            var barLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(10, 10),
            };

            setConteudo(Resx.AppResources.inicio, barLayout, null);
        }      

        #endregion
    }
}
