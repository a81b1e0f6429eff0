/*
 * Builds the login screen and checks the typed login and password against the user records in
 * App.Usuarios. The list is either the one already held by the app or, when the online checkbox is
 * ticked, one downloaded through the hub service, which also replaces the stored list. A match
 * needs dcrLogin equal to the login text and dcrSenha equal to the trimmed password after it goes
 * through the platform ICriptografia service. On success the user code is saved in preferences,
 * the resource culture is set from the user's language, a new MenuPage is installed and the
 * objective page is pushed. Each time the page appears, it first loads the hub settings from the
 * local database and then runs testarLogado, which can send the user to configuration or skip the
 * login.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ZalnoTec.Class;
using ZalnoTec.Dependencias;
using ZalnoTec.Model;
using ZalnoTec.Resx;
using ZalnoTec.WS;
using XLabs.Forms.Controls;
using CheckBox = XLabs.Forms.Controls.CheckBox;
using Xamarin.Forms;

namespace ZalnoTec.Pages
{
    /// <summary>
    /// Página de login do aplicativo
    /// </summary>
    public class LoginPage : ContentPage
    {
        #region --- ATRIBUTOS
        //Componentes
        public DratevikEntry eLogin, eSenha;
        public Image logo;
        public Button btnLogin;
        public CheckBox ckLogOnline;
        #endregion

        #region --- CONSTRUTOR
        public LoginPage()
        {
            // One of three background file names is picked at random each time the page is
            // constructed.
            BackgroundImage = changeBackground();

            Padding = 10;

            Button btnOpenConfiguration = new Button
            {
                BackgroundColor = Color.Transparent,
                Text = AppResources.openConfiguration,
                FontSize = 12,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor=Color.White
            };
            // The configuration page is shown modally, on top of the login page.
            btnOpenConfiguration.Clicked += (sender, e) =>
            {
                Navigation.PushModalAsync(new ConfiguracaoPage());
            };

            eLogin = new DratevikEntry()
            {
                WidthRequest = 200,
                Keyboard = Keyboard.Email,
                FontSize = 16
            };
            // Pressing return in the login field moves focus to the password field.
            eLogin.Completed += (s, e) => { eSenha.Focus(); };

            eSenha = new DratevikEntry()
            {
                IsPassword = true,
                WidthRequest = 200,
                Keyboard = Keyboard.Text,
                FontSize = 16
            };
            // Pressing return in the password field runs the same path as the button. The null
            // sender and args are fine because BtnLogin_Clicked never reads them.
            eSenha.Completed += (s, e) => { BtnLogin_Clicked(null, null); };
            
            btnLogin = new Button()
            {
                Text = AppResources.enter,
                BackgroundColor = Color.FromHex("00FF00"),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            
            btnLogin.Clicked += BtnLogin_Clicked;

            // The state of this box at click time chooses between the local check and the hub
            // download.
            ckLogOnline = new CheckBox()
            {
                DefaultText = AppResources.loginOnline
            };

            StackLayout stkBase = new StackLayout()
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = {
                    new StackLayout()
                    {
                        HorizontalOptions=LayoutOptions.Center,
                        VerticalOptions=LayoutOptions.End,
                        Children={
                            new Image()
                            {
                                Aspect = Aspect.AspectFit,
                                Source = Device.OnPlatform(ImageSource.FromFile("logoGis.png"), ImageSource.FromFile("logoGis.png"), ImageSource.FromResource("logoGis.png"))
                            },
                            new Frame(){
                                Padding = new Thickness(5,0)
                            }
                        }
                    },
                    new StackLayout()
                    {
                        Spacing=0,
                        Padding=20,
                        Opacity=0.7,
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        VerticalOptions=LayoutOptions.Start,
                        Children={
                            new Label {
                                // The two leading spaces indent the caption to line up with the
                                // entry text.
                                Text="  " + AppResources.login,
                                FontSize=18,
                                TextColor=Color.Black
                            },
                            eLogin,
                            new Frame(){
                                Padding = new Thickness(0,10)
                            },
                            new Label {
                                Text="  " + AppResources.password,
                                FontSize=18,
                                TextColor=Color.Black
                            },
                            eSenha,
                            new Frame(){
                                Padding = new Thickness(0,10)
                            },
                            ckLogOnline,
                            btnLogin
                        }
                    },
                    btnOpenConfiguration,
                    new Label {
                        Text=getApkVersion(),
                        FontSize=18,
                        TextColor=Color.White,
                        HorizontalOptions=LayoutOptions.CenterAndExpand
                    }
                }
            };

            Content = stkBase;
        }
        #endregion

        #region --- MÉTODOS
        /// <summary>
        /// Calls the Android API directly, so this page depends on the Android runtime. The label
        /// shows the package VersionName.
        /// </summary>
        private string getApkVersion()
        {
            var context = Android.App.Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, Android.Content.PM.PackageInfoFlags.Activities).VersionName.ToString();
        }

        /// <summary>
        /// Método que vava a existência de um usuário logado
        /// </summary>
        public void testarLogado()
        {
            // The CONFIGURADO preference defaults to an empty string. While it is empty, the
            // configuration page opens and the logged-in check is skipped.
            if (DratevikExtend.isEmptyOrNull(App.preferencias.obtemPreferencia("CONFIGURADO", "")))
            {
                Navigation.PushModalAsync(new ConfiguracaoPage(), true);
                return;
            }

            // A non-null usuarioLogado means a session already exists, so the login is bypassed
            // and the objective page is pushed straight away. Only CD_USUARIO is rewritten here,
            // not CDUSUARIO.
            if (App.usuarioLogado != null)
            {
                ((MasterDetailPage)App.Navegador.Parent).Master = new MenuPage();
                App.PaginaPadrao = RetornaObjetivoPage();
                App.preferencias.salvaPreferencia("CD_USUARIO", App.usuarioLogado.cdUsuario.ToString());

                NavigationPage.SetHasNavigationBar(this, true);
                Navigation.PushAsync(App.PaginaPadrao, true);

            }
        }

        /// <summary>
        /// A null password hashes like an empty one. Surrounding spaces are trimmed first, so "
        /// abc " and "abc" give the same hash.
        /// </summary>
        private string obterHashSenha(string pass)
        {
            return DependencyService.Get<ICriptografia>().Criptografa((pass ?? "").Trim());
        }

        private void eEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Valid addresses turn the text black and anything else gray. A match taking over 250
            // ms throws RegexMatchTimeoutException instead of returning false.
            bool isEmailValid = Regex.IsMatch(((Entry)sender).Text,
                              @"^(?(\"")(\"".+?(?<!\\)\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
                              @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$",
                              RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));

            ((Entry)sender).TextColor = isEmailValid ? Color.Black : Color.Gray;
        }

        /// <summary>
        /// Este evento faz o login do usuário quando o BTNLOGIN for clikado
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void BtnLogin_Clicked(object sender, EventArgs e)
        {
            // App.Load is paired with App.Ready. The online branch returns early and leaves
            // App.Ready to the hub callbacks, so every exit still reaches it.
            App.Load(true);

            // Starting with an empty list keeps FirstOrDefault from throwing. With no users, every
            // attempt ends in the login-failed alert.
            if (App.Usuarios == null)
            {
                App.Usuarios = new List<USUARIO>();
            };

            //Valida se a opção foi marcado para utilizar o hub para login
            if (ckLogOnline.Checked)
            {
                var wsHub = DependencyService.Get<iWSHub>();
                var record = RegistroHUB.createFromPreferenciasLocais();

                // Each click subscribes a new error lambda and the completion handler again.
                // Resetting both first keeps one click from firing several handlers.
                wsHub.resetHandlers(WSHandler.onGetUserCompleted);
                wsHub.resetHandlers(WSHandler.onGetUserError);
                wsHub.onGetUserCompleted += WsHub_OnGetUserCompleted;
                wsHub.onGetUserError += (object sender2, EventArgs args) =>
                {
                    DisplayAlert(AppResources.error, AppResources.errorDownloadingUsers, AppResources.ok);
                    App.Ready();
                };

                // The method returns right away, and the result arrives through onGetUserCompleted
                // or onGetUserError.
                wsHub.getUsers(record);

                return;
            }

            //Valida usuário antes
            var user = App.Usuarios.FirstOrDefault(a => a.dcrLogin == eLogin.Text && a.dcrSenha == obterHashSenha(eSenha.Text));
            // Dropping focus hides the keyboard before the alert or the navigation.
            eSenha.Unfocus();

            //Valida se o usuario foi obtido
            if (user == null)
            {
                DisplayAlert(AppResources.loginFailed, AppResources.messageLoginFailed, AppResources.ok);
            }
            else
            {
                //Salva login no banco
                App.preferencias.salvaPreferencia("CDUSUARIO", user.cdUsuario.ToString());
                // The user code is written under two preference keys: CDUSUARIO here and
                // CD_USUARIO, which testarLogado also writes.
                App.preferencias.salvaPreferencia("CD_USUARIO", user.cdUsuario.ToString());

                App.usuarioLogado = user;
                // The culture must be set before MenuPage and the objective page are built, so
                // they read their texts in the user's language.
                definirIdioma();

                ((MasterDetailPage)App.Navegador.Parent).Master = new MenuPage();
                App.PaginaPadrao = RetornaObjetivoPage();

                // The placeholder is set again because RetornaObjetivoPage may return an instance
                // built under an earlier culture.
                App.PaginaPadrao.eBusca.Placeholder = AppResources.search;
                NavigationPage.SetHasNavigationBar(this, true);
                App.Navegador.Navigation.PushAsync(App.PaginaPadrao);
            }

            App.Ready();
        }

        private PagePadrao RetornaObjetivoPage()
        {
            ObjetivoPage objetivoPage;
            // Reuses the shared ObjetivoPage instance when one exists and refreshes its texts.
            // Otherwise a new page is built.
            if (ObjetivoPage.objetivoPageInstance == null)
            {
                objetivoPage = new ObjetivoPage();
            }
            else
            {
                objetivoPage = ObjetivoPage.objetivoPageInstance;
                objetivoPage.atualizarIdioma();
            }
            return objetivoPage;
        }

        private void WsHub_OnGetUserCompleted(object sender, EventArgs e)
        {
            // The hard cast assumes the service always raises this event with ConfigArgs. Any
            // other EventArgs type throws InvalidCastException.
            ConfigArgs input = (ConfigArgs)e;

            App.Usuarios = input.usuarios;
            // The downloaded list replaces App.Usuarios and is saved to a file, so later offline
            // logins check against it.
            App.controle.salvaUsuariosEmArquivo(input.usuarios);

            //Valida usuário antes
            var user = App.Usuarios.FirstOrDefault(a => a.dcrLogin == eLogin.Text && a.dcrSenha == obterHashSenha(eSenha.Text));            

            // Unlike the local path, here the menu is replaced and App.Ready is called before the
            // alert or navigation.
            if (user != null)
            {
                ((MasterDetailPage)App.Navegador.Parent).Master = new MenuPage();
            }

            App.Ready();

            //Valida se o usuario foi obtido
            if (user == null)
            {
                DisplayAlert(AppResources.loginFailed, AppResources.messageLoginFailed, AppResources.ok);
            }
            else
            {
                //Salva login no banco
                App.preferencias.salvaPreferencia("CDUSUARIO", user.cdUsuario.ToString());
                // Both preference keys are saved, matching the local login path.
                App.preferencias.salvaPreferencia("CD_USUARIO", user.cdUsuario.ToString());

                App.usuarioLogado = user;
                definirIdioma();
                NavigationPage.SetHasNavigationBar(this, true);
                App.PaginaPadrao = RetornaObjetivoPage();
                App.Navegador.Navigation.PushAsync(App.PaginaPadrao);
            }
        }

        #region --- BACKGROUND
        public string changeBackground()
        {
            Random gerador = new Random();

            // The upper bound is exclusive, so index is 1, 2 or 3. For example, 2 gives
            // "login_background_2.png".
            int index = gerador.Next(1, 4);

            return "login_background_" + index + ".png";
        }
        #endregion

        #endregion

        #region --- EVENTOS
        protected async override void OnAppearing()
        {
            try
            {
                // When several rows share the name, LastOrDefault takes the last one returned. The
                // value is parsed as the hub timeout, not a port.
                var objConfigPorta = App.Database.Get<Config>().LastOrDefault(a => a.Nome == listaConfig.PortaHUB.ToString());
                // An empty or non-numeric stored timeout keeps the current value.
                int timeoutHub;
                if (objConfigPorta != null && int.TryParse(objConfigPorta.Valor, out timeoutHub))
                {
                    Constantes.timeout = timeoutHub;
                }
                var objConfigIP = App.Database.Get<Config>().LastOrDefault(a => a.Nome == listaConfig.UrlHUB.ToString());
                if (objConfigIP != null)
                {
                    // The server URL changes only when a UrlHUB row exists. Otherwise the current
                    // value stays.
                    Constantes.SERVER_URL_VALUE = objConfigIP.Valor;
                }
                // The navigation bar is hidden while the login is shown, and OnDisappearing shows
                // it again.
                NavigationPage.SetHasNavigationBar(this, false);
                // Runs after the settings load, so any navigation it starts already uses the
                // updated URL and timeout.
                testarLogado();

            }
            catch (Exception ex)
            {
                // Any failure in reading settings or in testarLogado is shown as an alert instead
                // of escaping this async void method.
                DisplayAlert(AppResources.erro, ex.Message, AppResources.ok);
            }
        }

        private void definirIdioma()
        {
            try
            {
                // With no logged-in user, or a user with no language code, the culture falls back
                // to the device's current culture.
                if (!DratevikExtend.isEmptyOrNull(App.usuarioLogado))
                {
                    var objLanguage = App.usuarioLogado.cdLanguage;
                    if (!DratevikExtend.isEmptyOrNull(objLanguage))
                    {
                        // An unknown culture name throws CultureNotFoundException. The catch then
                        // shows an error, and AppResources.Culture keeps its previous value.
                        AppResources.Culture = new CultureInfo(objLanguage);
                    }
                    else
                    {
                        AppResources.Culture = CultureInfo.CurrentCulture;
                    }
                }
                else
                {
                    AppResources.Culture = CultureInfo.CurrentCulture;
                }
            }
            catch (Exception)
            {
                DisplayAlert(AppResources.erro, AppResources.errorOnSetLanguage, AppResources.ok);
            }
        }

        protected override void OnDisappearing()
        {
            // Shows the navigation bar again so the pages pushed after login keep it.
            NavigationPage.SetHasNavigationBar(this, true);
        }


        #endregion
    }
}
