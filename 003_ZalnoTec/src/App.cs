/*
 * Starts the Xamarin.Forms application and holds the state its pages share through static members.
 * The constructor can take a norbebex reply and look up the plot it names and that plot's
 * measurement in the local database, storing both in Respondendo. It then reads platform services
 * and stored preferences to restore the logged-in user, server URL, company code and UI culture
 * before it creates the main page. Load, Ready and LoadPage push and pop a modal LoadingPage.
 * OnStart does a similar lookup when CD_MEDICAO_PARCELA is set, but keys it on a different column.
 * The database object is created on first use and reused after that.
 */
using System;

using Xamarin.Forms;
using ZalnoTec.Pages;
using ZalnoTec.Model;
using Newtonsoft.Json;
using ZalnoTec.Class;
using System.Linq;
using ZalnoTec.Resx;
using ZalnoTec.WS;
using ZalnoTec.Dependencias;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZalnoTec
{
    public class App : Application 
	{
        /// <summary>
        /// Backing field for Database; it stays null until the property is first read.
        /// </summary>
        static Data.ZalnoTecDatabase database;

        public int CD_MEDICAO_PARCELA;

        /// <summary>
        /// Passing a reply marks the session as answering that plot, and passing null clears
        /// RESULTADO_DO_NORBEBEX. A reply whose plot is not found leaves RESULTADO_DO_NORBEBEX,
        /// PARCELA and MEDICAO as they were.
        /// </summary>
        public App(norbebexResultJSON retorno = null)
        {
            if (retorno != null)
            {
                RETORNO_NORBEBEX = retorno;

                // Only the first entry of return_obj is read, as the plot code. A reply without one
                // (the map sync's) names no plot.
                int medicaoParcela = retorno.return_obj?.FirstOrDefault() ?? 0;

                string sql = @"SELECT 
                                * 
                            FROM 
                                SPP_MEDICOES_PARCELAS A 
                            WHERE 
                                A.CD_PARCELA = {0} 
                            LIMIT 1";
                // Example: a reply whose return_obj is [42, 7] gives WHERE A.CD_PARCELA = 42, and
                // a missing or empty list gives 0.
                sql = string.Format(sql, medicaoParcela);

                // FirstOrDefault yields null when no row matches the plot code.
                var p = Database.ExecuteEscalar<SPP_MEDICOES_PARCELAS>(sql).FirstOrDefault();

                if (!p.isEmptyOrNull())
                {
                    // The plot's measurement is read from the database unless it is the one
                    // already loaded.
                    if (Respondendo.MEDICAO.isEmptyOrNull() || Respondendo.MEDICAO.CD_MEDICAO != p.CD_MEDICAO)
                    {
                        string sqlm = @"SELECT 
                                * 
                            FROM 
                                SPP_MEDICOES A 
                            WHERE 
                                A.CD_MEDICAO = {0} 
                            LIMIT 1";
                        sqlm = string.Format(sqlm, p.CD_MEDICAO);

                        Respondendo.MEDICAO = Database.ExecuteEscalar<SPP_MEDICOES>(sqlm).FirstOrDefault();
                    }

                    // MEDICAO is settled before PARCELA is set, so both describe the same
                    // measurement once the flag is raised.
                    Respondendo.PARCELA = p;
                    Respondendo.RESULTADO_DO_NORBEBEX = true;
                }
            }
            else
            {
                Respondendo.RESULTADO_DO_NORBEBEX = false;
            }

            try
            {
                // The user-file read further down goes through controle.
                controle = DependencyService.Get<iControleArquivo>();
            }
            catch (Exception)
            {
                try
                {
                    // If resolving the service throws, a second attempt runs on the thread pool
                    // after 5000 ms. The constructor does not wait for it and goes on with
                    // controle as it was.
                    Task.Run(async () =>
                    {
                        await Task.Delay(5000);
                        controle = DependencyService.Get<iControleArquivo>();
                    });
                }
                catch (Exception)
                {

                }
            }

            preferencias = DependencyService.Get<iPreferenciasLocais>();

            Usuarios = new List<USUARIO>();

            // Each preference read passes an empty string as the default, so a missing key gives
            // "".
            Constantes.MODOAPP = preferencias.obtemPreferencia("MODO", "");

            // The user list is read only when the device is marked as configured and a user code
            // is stored. Otherwise Usuarios stays an empty list and usuarioLogado keeps its value.
            if (!preferencias.obtemPreferencia("CONFIGURADO", "").isEmptyOrNull() &&
                !preferencias.obtemPreferencia("CDUSUARIO", "").isEmptyOrNull())
            {
                Usuarios = controle.obtemUsuariosDeArquivo();

                if (Usuarios != null && Usuarios.Count > 0)
                {
                    // Convert.ToInt32 throws FormatException if the stored code is not numeric. A
                    // code of 0 or less selects no user.
                    int cdUsuario = Convert.ToInt32(preferencias.obtemPreferencia("CDUSUARIO", ""));

                    if (cdUsuario > 0)
                    {
                        // FirstOrDefault leaves usuarioLogado null when no user in the file has
                        // this code.
                        usuarioLogado = Usuarios.FirstOrDefault(a => a.cdUsuario == cdUsuario);

                        definirIdioma();
                    }
                }
            }

            Constantes.SERVER_URL_VALUE = preferencias.obtemPreferencia("serverURL", "");
            Constantes.COMPANY_CODE = preferencias.obtemPreferencia("CD_EMPR", "");

            ComeLocalNotification = CD_MEDICAO_PARCELA > 0;

            // Runs whether or not a user was matched, so a culture is always chosen, even when
            // nobody is logged in.
            definirIdioma();

            // MainPage gets a fresh MasterPage. GetMainPage builds the same type but does not
            // assign it.
            MainPage = new MasterPage();

            PaginaPadrao = new ObjetivoPage();
        }

        public static bool isLoading = false;

        /// <summary>
        /// Chama a página de loading ao invocar o sistema
        /// </summary>
        /// <param name="a"></param>
        public static async void Load(bool a = true)
        {
            // Pass true to show the loading page and false to close it. Both paths await the
            // navigation call.
            isLoading = true;

            if (a)
                await Navegador.Navigation.PushModalAsync(new LoadingPage(), true);
            else
                await Navegador.Navigation.PopModalAsync(true);
        }

        /// <summary>
        /// Remove a página de loading ao finalizar o carregamento do sistema
        /// </summary>
        public static void Ready()
        {
            if (isLoading)
            {
                // The pop is not awaited. isLoading is cleared at once, so a second Ready call
                // does nothing.
                Navegador.Navigation.PopModalAsync(true);
                isLoading = false;
            }
        }

        public static Page GetMainPage()
        {
            return new MasterPage();
        }

        public static ZalnoTec.Data.ZalnoTecDatabase Database
        {
            get
            {
                // The first read of Database creates the instance, and every later read returns
                // that same instance.
                if (database == null)
                {
                    database = new Data.ZalnoTecDatabase();
                }

                return database;
            }
        }

        /// <summary>
        /// Sets AppResources.Culture from the logged user's cdLanguage, for example "pt-BR". It
        /// falls back to the device's current culture when there is no user or no language code.
        /// </summary>
        private void definirIdioma()
        {
            try
            {
                if (!DratevikExtend.isEmptyOrNull(usuarioLogado))
                {
                    var cdLang = usuarioLogado.cdLanguage;

                    if (!DratevikExtend.isEmptyOrNull(cdLang))
                    {
                        AppResources.Culture = new System.Globalization.CultureInfo(cdLang);
                    }
                    else
                    {
                        AppResources.Culture = System.Globalization.CultureInfo.CurrentCulture;
                    }
                }
                else
                {
                    AppResources.Culture = System.Globalization.CultureInfo.CurrentCulture;
                }
            }
            catch
            {
                // Reached when any step above throws, for example when CultureInfo rejects the
                // stored language name. The culture keeps its previous value and an alert is shown
                // through Navegador.
                Navegador.DisplayAlert(AppResources.erro,
                                       AppResources.errorOnSetLanguage,
                                       AppResources.ok);
            }
        }

        /// <summary>
        /// Unlike Load, this does not update isLoading, so a page pushed here is not removed by
        /// Ready. Pages call it without an argument once their content is set, which closes the
        /// loading page opened before building them.
        /// </summary>
        public static void LoadPage(bool mostrar = false)
        {
            // Without a main page there is no navigation stack, so the call does nothing.
            if (Application.Current.MainPage != null)
            {
                if (mostrar)
                {
                    Application.Current.MainPage.Navigation.PushModalAsync(new LoadingPage());
                }
                else
                {
                    Application.Current.MainPage.Navigation.PopModalAsync(true);
                }
            }
        }

        public static bool isWizard = false;

        /// <summary>
        /// Propriedade global para validação de qual medição está respondendo
        /// </summary>
        public static ObjRespondendo Respondendo = new ObjRespondendo();

        /// <summary>
        /// Holds the progress of the measurement being answered. One instance is shared through
        /// Respondendo.
        /// </summary>
        public class ObjRespondendo
        {
            /// <summary>
            /// The position counters for row, tree, stem, section and pit all start at 1.
            /// </summary>
            public int Fila = 1;
            public int Arvore = 1;
            public int Fuste = 1;
            public int Secao = 1;
            public int Cova = 1;

            public List<OS> OSSelecionadas = new List<OS>();
            public List<SPP_MEDICOES_PARCELAS> ParcelasSelecionadas = new List<SPP_MEDICOES_PARCELAS>();
            public List<SPP_MEDICOES_PARCELAS> listaMedicoesParcelas = new List<SPP_MEDICOES_PARCELAS>();

            public int? CD_PLANTIO;
            public int? CD_OBJETIVO_MEDICAO;
            public int? CD_OPERACAO;
            public SPP_MEDICOES MEDICAO;
            public SPP_MEDICOES_PARCELAS PARCELA;
            public string nivelTotal;
            public string OPERACAOAVULSA;
            public bool TIPO_ALTURA;

            /// <summary>
            /// Set true by the constructor only when it received a reply whose plot was found, and
            /// set false when it received none.
            /// </summary>
            public bool RESULTADO_DO_NORBEBEX;

            public SPP_MEDICOES NOVA_MEDICAO;
            public SPP_MEDICOES_PARCELAS NOVA_PARCELA;

            public int CD_TAMANHO_PARCELA;

            public bool botoesDesabilitados;

            public int? CD_GRUPO;
            public int? CD_NIVEL_GRUPO;

            public bool permiteRedesNeurais;
        }

        public static PagePadrao pageModal;
        public static NavigationPage Navegador;
        public static Page MasterPage;
        public static PagePadrao PaginaPadrao;
        public static MenuPage MenuPadrao;

        public static ZalnoTec.Dependencias.iControleArquivo controle;
        public static ZalnoTec.Dependencias.iPreferenciasLocais preferencias;

        public static List<ZalnoTec.WS.USUARIO> Usuarios;
        public static USUARIO usuarioLogado;
        public static norbebexResultJSON RETORNO_NORBEBEX;

        /// <summary>
        /// Propriedade global que armazena a variável de configuração de URLHUB
        /// </summary>
        public static Config configAppUrlHUB;

        /// <summary>
        /// Propriedade global que armazena a variável de configuração de CodEmpresa
        /// </summary>
        public static Config configAppCodEmpresa;

        /// <summary>
        /// Propriedade global que armazena a variável de configuração de NomeDispositivo
        /// </summary>
        public static Config configAppNomeDispositivo;

        public static string talhaoSelecionado;
        public static string tipoOperacaoSelecionado;

        public static Class.Util util = new Class.Util();

        /// <summary>
        /// Assigned in the constructor from the new instance's CD_MEDICAO_PARCELA. OnStart sets it
        /// true when that code is nonzero.
        /// </summary>
        public static bool ComeLocalNotification = false;

        public static int contadorResultado = 0;

        protected override void OnStart()
        {

            // Unlike the constructor, this lookup matches CD_MEDICAO_PARCELA rather than
            // CD_PARCELA, and it reloads MEDICAO even when the same one is already loaded.
            if (CD_MEDICAO_PARCELA != 0)
            {
                ComeLocalNotification = true;

                int medicaoParcela = CD_MEDICAO_PARCELA;

                string sql = @"SELECT 
                                * 
                            FROM 
                                SPP_MEDICOES_PARCELAS A 
                            WHERE 
                                A.CD_MEDICAO_PARCELA = {0} 
                            LIMIT 1";
                sql = string.Format(sql, medicaoParcela);

                Respondendo.PARCELA = Database.ExecuteEscalar<SPP_MEDICOES_PARCELAS>(sql).FirstOrDefault();

                // Returning here leaves any earlier MEDICAO in place while PARCELA is now null.
                if (Respondendo.PARCELA == null)
                    return;

                string sqlm = @"SELECT 
                                * 
                            FROM 
                                SPP_MEDICOES A 
                            WHERE 
                                A.CD_MEDICAO = {0} 
                            LIMIT 1";
                // If no plot matches the code, PARCELA is null and the measurement is not read.
                sqlm = string.Format(sqlm, Respondendo.PARCELA.CD_MEDICAO);

                Respondendo.MEDICAO = Database.ExecuteEscalar<SPP_MEDICOES>(sqlm).FirstOrDefault();
            }
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
