/*
 * Shows the service orders (OS) fetched from a web-service hub, lets the user toggle which ones to
 * download, and starts the download of the selected orders. OnAppearing asks the hub for the list
 * and shows a loading view. WsReference_OnOSCompleted stores the result in
 * App.Respondendo.OSSelecionadas, and ReSyncList copies it into the static lsOS and puts the list
 * and button back on screen. Row taps toggle the selecionada flag on those shared objects.
 * BtnBaixar_Clicked sends the selected codes to the hub, builds a JSON payload for an external map
 * app, and saves its keys in local preferences. The nested cell class reads lsOS to pick each
 * row's colour.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZalnoTec.Class;
using ZalnoTec.Dependencias;
using System.Threading.Tasks;
using ZalnoTec.Model;
using Newtonsoft.Json;
using OxyPlot.Xamarin.Forms;
using Xamarin.Forms;
using Acr.UserDialogs;
using ZalnoTec.BO;
using Xamarin.Forms.Internals;
using Plugin.Media;
using ZalnoTec.WS;

namespace ZalnoTec.Pages
{
    public class BaixarOperacaoPage : PagePadrao
    {
        /// <summary>
        /// Content taken from a LoadingPage. OnAppearing swaps it into conteudo in place of the
        /// list and button, and ReSyncList removes it again.
        /// </summary>
        View load;
        ListView listaOS = new ListView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
        Button btnBaixar;
        StackLayout conteudo;
        EnviarDadosPageBO enviarDadosPageBO;
        /// <summary>
        /// Static so ListViewWithCheckBox can look up each row's index. ReSyncList replaces the
        /// instance, so cells always read whichever collection is current.
        /// </summary>
        public static ObservableCollection<OS> lsOS = new ObservableCollection<OS>();

        iPreferenciasLocais prefLocal = DependencyService.Get<iPreferenciasLocais>();

        public BaixarOperacaoPage() : base()
        {
            // The search box comes from the base page. Every text change re-runs the filter in
            // EBusca_TextChanged.
            eBusca.IsVisible = true;
            eBusca.IsEnabled = true;
            eBusca.Placeholder = Resx.AppResources.searchProcess;
            eBusca.TextChanged += EBusca_TextChanged;

            App.Load(true);

            listaOS.BeginRefresh();
            this.BackgroundColor = Color.White;
            listaOS = new ListView();
            listaOS.HasUnevenRows = true;
            listaOS.ItemsSource = lsOS;
            listaOS.ItemTemplate = new DataTemplate(typeof(ListViewWithCheckBox));
            // Finds the tapped order by both cdOrdemServ and flagOrigemOs and flips its
            // selecionada flag on the shared App.Respondendo.OSSelecionadas entry.
            listaOS.ItemSelected += (sender, e) =>
            {
                if (listaOS.SelectedItem != null)
                {
                    var marcado = App.Respondendo.OSSelecionadas.FirstOrDefault(a => a.cdOrdemServ == ((OS)listaOS.SelectedItem).cdOrdemServ && a.flagOrigemOs == ((OS)listaOS.SelectedItem).flagOrigemOs);
                    if (marcado != null)
                    {
                        App.Respondendo.OSSelecionadas.First(a => a.cdOrdemServ == ((OS)listaOS.SelectedItem).cdOrdemServ && a.flagOrigemOs == ((OS)listaOS.SelectedItem).flagOrigemOs).selecionada = !marcado.selecionada;
                    }

                    // Setting ItemsSource to null and then binding it again makes each cell run
                    // OnBindingContextChanged again, so the selected highlight is repainted.
                    listaOS.ItemsSource = null;
                    listaOS.BeginRefresh();

                    // While a search term is active, the filtered list is bound again instead of
                    // the full list, so toggling a row keeps the filter.
                    if (eBusca.Text != "" && eBusca.Text != null)
                    {
                        EBusca_TextChanged(null, null);
                    }
                    else
                        listaOS.ItemsSource = App.Respondendo.OSSelecionadas;

                    listaOS.EndRefresh();
                    // Clearing the selection lets the same row be tapped again. That clear raises
                    // ItemSelected once more, but the null check above makes it a no-op.
                    listaOS.SelectedItem = null;
                }

            };
            // Pull-to-refresh only rebuilds the list from the orders already in memory. It does
            // not make a new hub request.
            listaOS.IsPullToRefreshEnabled = true;
            listaOS.Refreshing += (sender, e) =>
            {
                ReSyncList();
            };

            btnBaixar = new Button() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End, BackgroundColor = Color.FromHex("f4af69"), TextColor = Color.White, Text = Resx.AppResources.downloadOS, BorderRadius = 10 };
            btnBaixar.Clicked += BtnBaixar_Clicked;

            load = (new LoadingPage().Content);

            // Starts as "S"/"N" for quality mode, then is replaced by the localized mode name
            // shown as the page header.
            string MODOAPP = (Constantes.MODOAPP == Constantes.MODO_QUALIDADE ? "S" : "N");

            if (MODOAPP == "S")
            {
                MODOAPP = Resx.AppResources.quality;
            }
            else
            {
                MODOAPP = Resx.AppResources.inventory;
            }

            // At first this holds only the header row. The list and download button are appended
            // later by ReSyncList, once data has arrived.
            conteudo = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 10),
                Children =
                {
                 new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                new Label {  Text = MODOAPP , HorizontalOptions = LayoutOptions.Start}
                }
            },
                }
            };

            prefLocal = DependencyService.Get<iPreferenciasLocais>();

            setConteudo(Resx.AppResources.downloadOperations, conteudo);
        }

        /// <summary>
        /// Case-insensitive substring filter over lsOS. It matches AbrevProcesso first and falls
        /// back to linha1 only when nothing matched. Example: with text "ab", if any order's
        /// AbrevProcesso contains "ab", only those orders are shown, even if other orders' linha1
        /// also contains "ab". An empty text matches every order.
        /// </summary>
        private void EBusca_TextChanged(object sender, TextChangedEventArgs e)
        {
            List<OS> LstFiltro = new List<OS>();

            LstFiltro = lsOS.Where(a => a.AbrevProcesso.ToLower().Contains(eBusca.Text.ToLower())).ToList();

            if (LstFiltro.Count == 0)
                LstFiltro = lsOS.Where(a => a.linha1.ToLower().Contains(eBusca.Text.ToLower())).ToList();

            listaOS.ItemsSource = LstFiltro;
        }

        /// <summary>
        /// Download flow: confirm pending results, show a loading modal, clear stored pictures,
        /// wire the hub result handlers, build the request and map payload, open the external app,
        /// then ask the hub to generate the order database.
        /// </summary>
        private async void BtnBaixar_Clicked(object sender, EventArgs e)
        {
            bool modalAberto = false;
            try
            {

                // The button stays disabled while this handler runs and is re-enabled in finally.
                btnBaixar.IsEnabled = false;
                // Continues only if no result is pending, or if the user answered yes to the
                // warning.
                if (await verificaResultado())
                {
                    await Navigation.PushModalAsync(new LoadingPage());
                    // Tracked so the catch block pops the loading modal only if this handler
                    // pushed it.
                    modalAberto = true;
                    // If deleting the stored pictures fails, the user sees an alert but the
                    // download still goes ahead.
                    if (!App.Database.DeleteDatabasePictures())
                    {
                        await DisplayAlert(Resx.AppResources.errorOccurred, Resx.AppResources.erroDeletarImagem, Resx.AppResources.ok);
                    }
                    iWSHub hub = DependencyService.Get<iWSHub>();
                    // Each hub event is reset with its WSHandler value before a new handler is
                    // attached.
                    hub.resetHandlers(WSHandler.onGerarBancoOsError);
                    hub.onGerarBancoOsError += (s1, e1) =>
                    {
                        Navigation.PopModalAsync(true);
                        DisplayAlert(Resx.AppResources.error, Resx.AppResources.osDownloadError, Resx.AppResources.ok);
                    };
                    hub.resetHandlers(WSHandler.onGerarBancoOsCompleted);
                    // On success: close the loading modal, confirm to the user, refresh the local
                    // database through AtualizaDB, and leave this page.
                    hub.onGerarBancoOsCompleted += (async (s1, e1) =>
                    {
                        try
                        {
                            await Navigation.PopModalAsync(true);
                            await DisplayAlert(Resx.AppResources.success, Resx.AppResources.osDownloadSuccess, Resx.AppResources.ok);
                            App.Database.AtualizaDB();
                            await Navigation.PopAsync(true);
                        }
                        catch (Exception ex)
                        {
                            await DisplayAlert(Resx.AppResources.error, ex.Message, Resx.AppResources.ok);
                        }
                    });

                    var request = ZalnoTec.WS.RegistroHUB.createFromPreferenciasLocais();
                    // Joins the selected orders as origin flag followed by order code. For
                    // example, flag "A" with code 12 and flag "B" with code 7 give "A12,B7".
                    request.OSCode = String.Join(",", App.Respondendo.OSSelecionadas.Where(a => a.selecionada).Select(a => $"{a.flagOrigemOs}{a.cdOrdemServ}").ToArray());

                    var selecionadas = App.Respondendo.OSSelecionadas.Where(a => a.selecionada).ToList();
                    var device = DependencyService.Get<iDevice>();

                    // A single payload object is reused for every selected order. Its fields are
                    // overwritten on each pass, so jsonString holds only the last serialization
                    // when it is passed to the external app.
                    norbebexJSON json = new norbebexJSON();
                    string jsonString = "";

                    foreach (var os in selecionadas)
                    {

                        // Set on each pass, so the last selected order's map key is the one left
                        // in Constantes.
                        Constantes.client_key = os.MapKeyNorbebex;
                        // The user's stored password is decrypted through ICriptografia, then its
                        // ASCII bytes are Base64-encoded for the payload's password field.
                        string desc = descript(App.usuarioLogado.dcrSenha);
                        string enc = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(desc));


                        json.client_key = os.MapKeyNorbebex;
                        json.application_id = "NORBEBEX_ANALYTICS";
                        json.user_id = App.usuarioLogado.cdUsuario;
                        json.environment = "PRD";
                        json.login = App.usuarioLogado.dcrLogin;
                        json.password = enc;
                        json.display = new norbebexDisplayJSON
                        {
                            title = Resx.AppResources.downloadMap
                        };

                        json.action = "SYNC";
                        json.tools = new string[] { "GEOCODE", "GOTO" };
                        json.primary_layer = new norbebexLayerJSON
                        {
                            visible = "S"
                        };

                        // Each comma-separated operational unit overwrites application_key, so the
                        // last unit wins. For example, "U1,U2" leaves "U2".
                        var unidades = os.UnidadeOperacional.Split(',');

                        if (unidades.Count() == 0)
                        {
                            json.application_key = "norbebex_analytics_17";

                            jsonString = JsonConvert.SerializeObject(json, Newtonsoft.Json.Formatting.Indented);
                        }
                        else
                            foreach (var s in unidades)
                            {
                                json.application_key = s;

                                jsonString = JsonConvert.SerializeObject(json, Newtonsoft.Json.Formatting.Indented);
                            }
                        // The last application key and the current client key are kept in
                        // Constantes and also saved to preferences, once per selected order.
                        Constantes.application_key = json.application_key;

                        saveConfigGis(Constantes.application_key, Constantes.client_key);
                    }

                    // Opens the external app with the last serialized payload. If no order is
                    // selected, the loop never runs and the string stays empty.
                    device.OpenAppNorbebex(jsonString);

                    //Gera o banco
                    hub.gerarBancoOs(request);
                }

            }
            catch (Exception ex)
            {
                // On any exception, the loading modal is closed if it was shown, and a generic
                // download error is displayed.
                if (modalAberto)
                    await Navigation.PopModalAsync(true);
                await DisplayAlert(Resx.AppResources.error, Resx.AppResources.ocorreuErroAoBaixarDados, Resx.AppResources.ok);
            }
            finally
            {

                btnBaixar.IsEnabled = true;
            }

        }

        /// <summary>
        /// Saves both keys under fixed preference names. Exceptions are swallowed, so a preference
        /// failure does not abort the download loop.
        /// </summary>
        private void saveConfigGis(string application_key, string client_key)
        {
            try
            {
                iPreferenciasLocais preferencias = DependencyService.Get<iPreferenciasLocais>();
                preferencias.salvaPreferencia("application_key", application_key);
                preferencias.salvaPreferencia("client_key", client_key);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true when getParcelaPendente finds nothing. Otherwise it returns the user's
        /// Yes/No answer to a warning that names the pending record. For example, ID_REGIAO 1,
        /// ID_PROJETO 2 and CD_TALHAO 3 produce "(1-2-3)" in the message.
        /// </summary>
        public async Task<bool> verificaResultado()
        {
            SPP_RESULTADOS2 ResultadoPendente = getBO().getParcelaPendente();
            if (ResultadoPendente == null)
                return true;
            else
                return await DisplayAlert(Resx.AppResources.alertData, Resx.AppResources.messageAlertData +
                    " (" + ResultadoPendente.ID_REGIAO + "-" + ResultadoPendente.ID_PROJETO + "-" +
                    ResultadoPendente.CD_TALHAO + ") " + Resx.AppResources.messageAlertData2, Resx.AppResources.yes, Resx.AppResources.no);
        }

        /// <summary>
        /// Runs each time the page appears. It clears the list and requests the orders again, with
        /// FlagQualidade "S" or "N" from the app mode. It also replaces the list and button with
        /// the loading view until WsReference_OnOSCompleted calls ReSyncList.
        /// </summary>
        protected override void OnAppearing()
        {
            lsOS.Clear();
            iWSHub hub = DependencyService.Get<iWSHub>();
            hub.resetHandlers(WSHandler.onOSCompleted);
            hub.onOSCompleted += WsReference_OnOSCompleted;
            var request = ZalnoTec.WS.RegistroHUB.createFromPreferenciasLocais();
            request.FlagQualidade = Constantes.MODOAPP == Constantes.MODO_QUALIDADE ? "S" : "N";
            hub.getOS(request);
            listaOS.BeginRefresh();

            conteudo.Children.Remove(listaOS);
            conteudo.Children.Remove(btnBaixar);
            conteudo.Children.Add(load);
        }

        public void Base64ToImage()
        {


        }

        /// <summary>
        /// Hub callback for the order request. The event args are cast to ConfigArgs, and their
        /// operacoes become the shared list that selection and download work on.
        /// </summary>
        private void WsReference_OnOSCompleted(object sender, EventArgs e)
        {
            prefLocal = DependencyService.Get<iPreferenciasLocais>();

            ConfigArgs o = (ConfigArgs)e;
            // Replacing the shared list drops any selection made before the page reappeared.
            App.Respondendo.OSSelecionadas = o.operacoes;

            ReSyncList();

            // Fades the list to full opacity over 1000 ms.
            listaOS.FadeTo(1, 1000, Easing.Linear);

            listaOS.EndRefresh();
        }

        /// <summary>
        /// Rebuilds lsOS as a new collection holding the same OS objects as
        /// App.Respondendo.OSSelecionadas. Row taps change those objects, and cell colouring looks
        /// them up by index.
        /// </summary>
        public void ReSyncList()
        {
            lsOS.Clear();
            lsOS = new ObservableCollection<OS>(App.Respondendo.OSSelecionadas);
            listaOS.ItemsSource = lsOS;

            listaOS.EndRefresh();

            // Removing before adding keeps exactly one list and one button, with the button below
            // the list. This holds whether coming from the loading state or from pull-to-refresh.
            conteudo.Children.Remove(load);
            conteudo.Children.Remove(listaOS);
            conteudo.Children.Remove(btnBaixar);
            conteudo.Children.Add(listaOS);
            conteudo.Children.Add(btnBaixar);
        }
        /// <summary>
        /// Returns the decrypted form of the given stored value through the platform ICriptografia
        /// service.
        /// </summary>
        private string descript(string user)
        {
            string s = DependencyService.Get<ICriptografia>().Descriptografa(user);
            return s;
        }

        /// <summary>
        /// Creates the business object on first use and then reuses that one instance.
        /// </summary>
        EnviarDadosPageBO getBO()
        {
            if (DratevikExtend.isEmptyOrNull(enviarDadosPageBO))
            {
                enviarDadosPageBO = new EnviarDadosPageBO();
            }
            return enviarDadosPageBO;
        }

        /// <summary>
        /// Row cell with a check image bound to imgChk and two stacks of small caption labels above
        /// bold bound values, placed side by side in a grid.
        /// </summary>
        public class ListViewWithCheckBox : ViewCell
        {
            Grid grid;
            public ListViewWithCheckBox()
            {
                grid = new Grid
                {
                    RowDefinitions = {
                        new RowDefinition { Height = new GridLength (1, GridUnitType.Star) }
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength (30, GridUnitType.Absolute) }
                    }
                };

                Image O_check = new Image { VerticalOptions = LayoutOptions.CenterAndExpand };
                O_check.SetBinding(Image.SourceProperty, new Binding("imgChk"));

                Label labelStatus = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold
                };
                labelStatus.SetBinding(Label.TextProperty, new Binding("linha1"));

                Label labelNumero = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold
                };
                labelNumero.SetBinding(Label.TextProperty, new Binding("linha2"));

                Label labelAbrevProcesso3 = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold
                };
                labelAbrevProcesso3.SetBinding(Label.TextProperty, new Binding("linha3"));

                Label labelTransmitido2 = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold
                };
                labelTransmitido2.SetBinding(Label.TextProperty, new Binding("unidadeGestao"));

                Label labelTransmitido = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold
                };
                labelTransmitido.SetBinding(Label.TextProperty, new Binding("dcrProgramMedicao"));

                Label labelTransmitido1 = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold
                };
                labelTransmitido1.SetBinding(Label.TextProperty, new Binding("AbrevProcesso"));

                var labelStack = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Margin = 5,
                    MinimumHeightRequest = 160,
                    Children = {
                        new Label{Text=Resx.AppResources.workerOrder,Margin=0,FontSize=9},
                        labelStatus,
                        new Label{Text=Resx.AppResources.proccess,Margin=0,FontSize=9},
                        labelTransmitido1,
                         new Label{Text=Resx.AppResources.provider,Margin=0,FontSize=9},
                         labelNumero,
                    }
                };

                var labelStack2 = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Margin = 5,
                    MinimumHeightRequest = 160,
                    Children = {
                        new Label{Text=Resx.AppResources.qtyPrevistReal,Margin=0,FontSize=9},
                        labelAbrevProcesso3,
                        new Label{Text=Resx.AppResources.programming,Margin=0,FontSize=9},
                        labelTransmitido,
                        new Label{Text=Resx.AppResources.managementUnit,Margin=0,FontSize=9},
                        labelTransmitido2,
                    }
                };

                grid.Padding = 0;
                grid.Margin = 0;

                //Adiciona os array de stack no grid
                grid.Children.Add(O_check, 0, 0);
                grid.Children.Add(labelStack, 1, 0);
                grid.Children.Add(labelStack2, 2, 0);

                // The grid becomes the cell's view. OnBindingContextChanged later passes each
                // order to it as its binding context.
                View = grid;
            }

            /// <summary>
            /// Forwards the order to the grid, then colours the row by its position in lsOS: even
            /// index white, odd index light green. A selected order is always light blue.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                if (BindingContext != null)
                {
                    View.BindingContext = BindingContext;
                }
                OS item = (OS)BindingContext;

                base.OnBindingContextChanged();

                if (BaixarOperacaoPage.lsOS.Count > 0)
                {
                    // IndexOf returns -1 for an order not found in lsOS. In C#, -1 % 2 is -1, so
                    // such a row gets the odd-row colour.
                    int vLinha = BaixarOperacaoPage.lsOS.IndexOf(item);
                    grid.BackgroundColor = vLinha % 2 == 0 ? Color.FromHex("ffffff") : Color.FromHex("e5ffc2");

                    if (item != null)
                    {
                        // Checked after the alternating colour, so the selection colour overrides
                        // it.
                        grid.BackgroundColor = item.selecionada ? Color.FromHex("d6f2fb") : grid.BackgroundColor;
                    }
                }
            }
        }
    }
}
