using Xamarin.Forms;

namespace ZalnoTec.Pages
{
    /// <summary>
    /// Página de logout do aplicativo
    /// </summary>
    public class LogoutPage : ContentPage
    {
        #region --- CONSTRUTOR
        /// <summary>
        /// Has no content; only the ContentPage defaults apply.
        /// </summary>
        public LogoutPage()
        {
            
        }
        #endregion
    }
}
