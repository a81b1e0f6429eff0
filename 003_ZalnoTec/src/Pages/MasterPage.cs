/*
 * Builds the app shell: a new menu becomes the master pane, and a navigation stack rooted at a
 * loading page becomes the detail. Both are kept in static App fields for other code, and login
 * opens on top at startup.
 */
using Xamarin.Forms;

namespace ZalnoTec.Pages
{
    /// <summary>
    /// Página master para o projeto aplicativo
    /// </summary>
    public class MasterPage : MasterDetailPage
    {
        #region --- CONSTRUTOR
        public MasterPage()
        {
            App.MenuPadrao = new MenuPage();
            NavigationPage.SetHasNavigationBar(this, false);
			App.isWizard = false;
            Master = App.MenuPadrao;
            App.MasterPage = this.Master;

            App.Navegador = new NavigationPage(new LoadingPage())
            {
                BarBackgroundColor = Color.FromHex("3a59e8"),
                BarTextColor = Color.White
            };

            Detail = App.Navegador;

            // Not awaited, so the constructor returns before the push finishes; login sits above
            // the loading page in the stack.
            App.Navegador.Navigation.PushAsync(new LoginPage());

            BackgroundColor = Color.FromHex("FBF9FF");
            Detail.BackgroundColor = Color.White;
        }
        #endregion

        
        protected override void OnAppearing()
        {
            base.OnAppearing();

        }

    }
}
