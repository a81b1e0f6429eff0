/*
 * Lists the user's field measurements from the local database and opens the screens for entering
 * their data. The page's BindingContext works as an inbox: the grouping picker and other code
 * assign a stand row, an inventory-type row, a plot row or a TipoAgrupamento value, and
 * OnBindingContextChanged stores it in App.Respondendo and reloads. Listar is the single reload
 * path: it filters and groups the rows, rebuilds the stand and plot id lists that the map toolbar
 * button sends to an external app, and binds the groups to the static ListView. OnAppearing
 * reloads every time the page is shown, and can first capture a GPS fix for the current plot and
 * open VariaveisPage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZalnoTec.BO;
using ZalnoTec.Class;
using ZalnoTec.Dependencias;
using ZalnoTec.Model;
using ZalnoTec.Resx;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using XLabs;

namespace ZalnoTec.Pages
{

    public class ObjetivoPage : PagePadrao
    {
        /// <summary>
        /// Last GPS fix taken by geolocation, kept after that method returns.
        /// </summary>
        Position position;
        /// <summary>
        /// Comma-separated CD_USO_SOLO codes of the rows listed by the last Listar run. It starts
        /// with "0", so the map's IN clause always has at least one value.
        /// </summary>
        string LISTA_TALHOES = "0";
        /// <summary>
        /// Comma-separated CD_PARCELA codes of every plot row in the database, not only the listed
        /// ones, also starting with "0".
        /// </summary>
        string LISTA_Parcelas = "0";
        /// <summary>
        /// CD_PARCELA codes of plots whose FLAG_FINALIZADO is "S"; the map button sends them as a
        /// separate colour class. It stays null until Listar has run once.
        /// </summary>
        List<string> LISTA_Parcelas_finalizadas;
        /// <summary>
        /// Set by each constructor, so it points at the most recently built page.
        /// </summary>
        public static ObjetivoPage objetivoPageInstance;
        /// <summary>
        /// Static, so it is shared by every instance. ItemObjetivo uses a row's position in it to
        /// choose the alternating background.
        /// </summary>
        public static ObservableCollection<SPP_MEDICOES> listaOriginal = new ObservableCollection<SPP_MEDICOES>();
        /// <summary>
        /// Static and shared by every instance. Group headers use GrupoItemObjetivo, and the
        /// constructor sets the row template. RecycleElement reuses cells, so each cell must
        /// rebuild its state whenever its binding context changes.
        /// </summary>
        public static ListView listaObjetivo = new ListView(ListViewCachingStrategy.RecycleElement)
        {
            IsGroupingEnabled = true,
            HasUnevenRows = true,
            GroupHeaderTemplate = new DataTemplate(typeof(GrupoItemObjetivo)),
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        /// <summary>
        /// Content of a LoadingPage shown inline above the list until OnAppearing removes it.
        /// </summary>
        View load;
        StackLayout conteudo;

        Picker pkAgrupamento;
        Label labelPkAgrupamento;
        /// <summary>
        /// Word appended to the "select one" prompt of the inventory-type bar; atualizarIdioma
        /// refreshes it.
        /// </summary>
        string tituloLbOperacao = AppResources.typeOfInventory;
        /// <summary>
        /// Matches the picker's first entry, although the picker itself starts with no selection.
        /// </summary>
        TipoAgrupamento tipoAgrupamento = TipoAgrupamento.OrdemServico;

        Button btnTalhao;
        Button btnOperacao;
        Label lbTalhao;
        Label lbOperacao;
        AbsoluteLayout abOperacao;
        AbsoluteLayout abTalhao;

        public XLabs.Forms.Controls.CheckBox ckVisualizarTodas;

        Button btnNovaMedicao;

        /// <summary>
        /// Dispatches on the runtime type of the new BindingContext. A stand row sets the stand
        /// filter, an inventory-type row sets the type filter, a plot row opens its variables, and
        /// a TipoAgrupamento changes the grouping. Each filter branch then relists, and Listar
        /// shows the matching "X" bar. Any other type is ignored.
        /// </summary>
        protected override async void OnBindingContextChanged()
        {
            // Both stand row types have CD_PLANTIO and LINHATALHAO.
            if (BindingContext.GetType() == typeof(SPP_MEDICOES) || BindingContext.GetType() == typeof(SPP_PLANTIOS))
            {
                // dynamic lets one branch read the same members from either row type; the members
                // are resolved at run time.
                dynamic borrowMedicao = BindingContext;
                App.Respondendo.CD_PLANTIO = borrowMedicao.CD_PLANTIO;
                lbTalhao.Text = borrowMedicao.LINHATALHAO;
                // "X" turns the stand button into a clear action; its click handler checks
                // CD_PLANTIO to decide which action to take.
                btnTalhao.Text = "X";
                lbTalhao.IsVisible = true;
                Listar();
            }
            else
            if (BindingContext.GetType() == typeof(SPP_OBJETIVOS_MEDICAO))
            {
                // The type's ID goes to the shared filter that Listar reads, and its abbreviation
                // becomes the label.
                App.Respondendo.CD_OBJETIVO_MEDICAO = ((SPP_OBJETIVOS_MEDICAO)BindingContext).CD_OBJETIVO_MEDICAO;
                lbOperacao.Text = ((SPP_OBJETIVOS_MEDICAO)BindingContext).ABREV_OBJETIVO_MEDICAO.ToString();
                lbOperacao.IsVisible = true;
                btnOperacao.Text = "X";
                Listar();
            }
            else
            if (BindingContext.GetType() == typeof(SPP_MEDICOES_PARCELAS))
            {
                App.Respondendo.PARCELA = (SPP_MEDICOES_PARCELAS)BindingContext;
                if (App.Respondendo.PARCELA == null)
                {
                    await DisplayAlert(AppResources.missingData, AppResources.messageMissingData, AppResources.ok);
                }
                else
                {
                    // false is passed here, while the list's one-plot shortcut passes true;
                    // VariaveisPage receives the current measurement as its context.
                    var page = new VariaveisPage(false);
                    page.BindingContext = App.Respondendo.MEDICAO;
                    Navigation.PushAsync(page);
                }
            }
            else
            if (BindingContext.GetType() == typeof(TipoAgrupamento))
            {
                // Listar reads this field in its sort and group key selectors.
                tipoAgrupamento = (TipoAgrupamento)BindingContext;
                Listar();
            }
        }

        /// <summary>
        /// Builds every control, wires their handlers and sets the layout. The stand and type bars
        /// start hidden, and Listar shows them when their filters hold a value.
        /// </summary>
        public ObjetivoPage()
        {
            btnNovaMedicao = new Button
            {
                Text = "+",
                FontSize = 40,
                BackgroundColor = Color.LightGreen,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BorderRadius = 40,
                BorderColor = Color.DarkGreen
            };
            Title = AppResources.medicoes;
            load = new LoadingPage().Content;
            objetivoPageInstance = this;
            pkAgrupamento = new Picker
            {
                Title = AppResources.grouped,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // The order of these four entries must match the index checks in SelectedIndexChanged
            // and the index writes in atualizarIdioma.
            pkAgrupamento.Items.Add(AppResources.orderOfService);
            pkAgrupamento.Items.Add(AppResources.project);
            pkAgrupamento.Items.Add(AppResources.stand);
            pkAgrupamento.Items.Add(AppResources.typeOfInventory);
            // Maps the picker index to a grouping and hands it over through BindingContext, so
            // OnBindingContextChanged does the relist. For example, index 2 (stand) becomes
            // TipoAgrupamento.Talhao.
            pkAgrupamento.SelectedIndexChanged += async (sender, e) =>
            {
                if (pkAgrupamento.SelectedIndex == 0)
                {
                    BindingContext = TipoAgrupamento.OrdemServico;
                }
                else if (pkAgrupamento.SelectedIndex == 1)
                {
                    BindingContext = TipoAgrupamento.Projeto;
                }
                else if (pkAgrupamento.SelectedIndex == 2)
                {
                    BindingContext = TipoAgrupamento.Talhao;
                }
                else if (pkAgrupamento.SelectedIndex == 3)
                {
                    BindingContext = TipoAgrupamento.Operacao;
                }
            };
            btnNovaMedicao.Clicked += BtnNovaMedicao_Clicked;
            btnNovaMedicao.WidthRequest = 80;
            btnNovaMedicao.HeightRequest = 80;
            ckVisualizarTodas = new XLabs.Forms.Controls.CheckBox
            {
                DefaultText = AppResources.viewAll + "/" + AppResources.finalized,
                HorizontalOptions = LayoutOptions.FillAndExpand,

            };
            // Toggling the checkbox relists; Listar hides rows with PROGRESSAO of 1 or more unless
            // it is checked.
            ckVisualizarTodas.CheckedChanged += async (sender, e) =>
            {
                Listar();
            };
            listaObjetivo.ItemTemplate = new DataTemplate(typeof(ItemObjetivo));

            BackgroundColor = Color.White;
            // Map button. It builds a JSON request from the id lists of the last Listar run and
            // passes it to the platform iDevice service, which opens the external map app for
            // choosing one plot.
            var visualizarMapa = new ToolbarItem("Norbebex", "btnmapa.png", async () =>
            {
                var dev = DependencyService.Get<iDevice>();
                // Paints the finished plots in their own colour on top of the layer's base colour.
                List<renderValuesJson> render_values = new List<renderValuesJson>
                {
                    new renderValuesJson{
                        values = LISTA_Parcelas_finalizadas,
                        color = "#3539d0"
                    }
                };
                var unidadeOPSelecionada = "norbebex_analytics_17";
                // Takes one representative measurement per CD_UNIDADE_OPERACIONAL, so keys has one
                // entry for each distinct unit.
                var keys = App.Database.Get<SPP_MEDICOES>()
                    .GroupBy(a => a.CD_UNIDADE_OPERACIONAL)
                    .Select(a => a.First());
                if (keys.Any())
                {
                    // With several units the user must pick one. The action sheet lists each
                    // unit's DCR_ORDEM_SERVICO, and the chosen text is matched back to its unit.
                    // If the sheet is dismissed (choice null), the default key set above is kept.
                    if (keys.Count() > 1)
                    {
                        var ordens = new string[keys.Count()];
                        int i = 0;
                        foreach (var item in keys)
                        {
                            ordens[i] = item.DCR_ORDEM_SERVICO;
                            i++;
                        }
                        await DisplayAlert(AppResources.alert, AppResources.existeMaisDeUmaBasemap, AppResources.ok);
                        var choice = await DisplayActionSheet(AppResources.ordemDeServico, null, null, ordens);
                        if (choice != null)
                        {
                            var SPPMEDICAO = keys.Where(a => a.DCR_ORDEM_SERVICO == choice).FirstOrDefault();
                            unidadeOPSelecionada = SPPMEDICAO.CD_UNIDADE_OPERACIONAL.ToString();
                        }
                    }
                    else
                    {
                        var UnidadeOP = keys.FirstOrDefault().CD_UNIDADE_OPERACIONAL;
                        unidadeOPSelecionada = keys.FirstOrDefault().CD_UNIDADE_OPERACIONAL.ToString();
                    }
                }


                string aplicaKey = string.Empty;
                // A unit code of 0 means no unit; the key loaded from preferences by LoadConfigGis
                // is used instead.
                if (unidadeOPSelecionada == "0")
                {
                    aplicaKey = Constantes.application_key;
                }
                else
                {
                    aplicaKey = unidadeOPSelecionada;
                }

                var norbebex = new norbebexJSON();
                norbebex.application_id = "NORBEBEX_ANALYTICS";
                norbebex.user_id = App.usuarioLogado.cdUsuario;
                norbebex.environment = "PRD";
                norbebex.application_key = aplicaKey;
                norbebex.display = new norbebexDisplayJSON { title = AppResources.selecioneAParcela };
                norbebex.action = "SELECT";
                norbebex.tools = new string[2] { "GEOCODE", "GOTO" };
                // The primary layer is restricted to the plot codes from LISTA_Parcelas. The
                // additional layer is restricted to the stand codes from LISTA_TALHOES.
                norbebex.primary_layer = new norbebexLayerJSON
                {
                    visible = "S",
                    where_clause = this.formatCdMedicaoInRestrictionClause("CD_PARCELA", LISTA_Parcelas),
                    symbology = new simbologyJson
                    {
                        symbology_option = "UNIQUE_VALUE",
                        renderer = new rendererJson
                        {
                            field = "CD_PARCELA",
                            color = "#c0392b",
                            render_values = render_values
                        }
                    },

                };
                norbebex.additional_layer = new norbebexLayerJSON
                {
                    visible = "S",
                    where_clause = this.formatCdMedicaoInRestrictionClause("CD_USO_SOLO", LISTA_TALHOES)

                };
                lbTitulo.Text = AppResources.listWorkOrder;
                // Only one record can be selected. It returns CD_PARCELA, and its label shows the
                // plot number through the {NRO_PARCELA} placeholder.
                norbebex.select_option = new norbebexOptionJSON
                {
                    label = AppResources.parcelaN + " {NRO_PARCELA}",
                    return_field = "CD_PARCELA",
                    max_records = 1,
                    spatial_validation_tolerance = 10,
                    spatial_validation = "N"
                };

                string json = JsonConvert.SerializeObject(norbebex, Newtonsoft.Json.Formatting.Indented);
                dev.OpenAppNorbebex(json);
            });

            ToolbarItems.Add(visualizarMapa);
            // Every text change relists. The search filter applies only from three characters on,
            // so shorter text reloads the unfiltered list.
            eBusca.TextChanged += EBusca_TextChanged;
            // Handles a tapped measurement. It shows a modal loading page, stores the row as
            // App.Respondendo.MEDICAO, and picks the next screen from the row's plots.
            listaObjetivo.ItemSelected += async (sender, e) =>
            {
                // Setting SelectedItem to null at the end raises this event again with no
                // selection; this check makes that second call do nothing.
                if (listaObjetivo.SelectedItem != null)
                {
                    App.Navegador.Navigation.PushModalAsync(new LoadingPage());
                    var CD_MEDICAO = (SPP_MEDICOES)((object)e.SelectedItem);
                    App.Respondendo.MEDICAO = CD_MEDICAO;
                    var objetivoBO = new ObjetivoPageBO();
                    var parcelaList = objetivoBO.getListSppMedicoesParcela(CD_MEDICAO.CD_MEDICAO);
                    var ObjetivoAtual = objetivoBO.getSppMedicoesParcela(CD_MEDICAO.CD_OBJETIVO_MEDICAO);

                    if (!DratevikExtend.isEmptyOrNull(parcelaList) && DratevikExtend.isEmptyOrNull(ObjetivoAtual))
                    {
                        App.Respondendo.PARCELA = parcelaList.First();
                        App.Respondendo.MEDICAO.NUM_PARCELAS_PREV = 1; // ATUALIZA PARA 1
                        App.Database.UpdateTable(App.Respondendo.MEDICAO);
                        App.Respondendo.nivelTotal = "nivel3";

                        var page = new VariaveisPage(true);
                        page.BindingContext = App.Respondendo.MEDICAO;
                        Navigation.PushAsync(page);
                    }
                    else if (parcelaList.Any(x => x.VERIFICA_PESQUISA))
                    {
                        App.Respondendo.nivelTotal = "nivel2";

                        ParcelasPesquisaPage page = new ParcelasPesquisaPage();
                        App.Navegador.Navigation.PopModalAsync(true);
                        page.BindingContext = CD_MEDICAO;
                        Navigation.PushAsync(page);
                    }
                    else
                    {
                        App.Respondendo.nivelTotal = "nivel2";
                        ParcelasPage page = new ParcelasPage();
                        App.Navegador.Navigation.PopModalAsync(true);
                        page.BindingContext = CD_MEDICAO;
                        Navigation.PushAsync(page);
                    }
                }
                // Clearing the selection lets the same row be tapped again.
                listaObjetivo.SelectedItem = null;

            };
            btnTalhao = new Button
            {
                BackgroundColor = Color.Transparent,
                Text = "+",
                FontSize = 14,
                TextColor = Color.White,
                Margin = -3
            };
            // Toggles the stand filter. With no stand set, it opens the stand picker modal and
            // registers this page in App.pageModal. With a stand set, it clears the filter,
            // restores the prompt text and relists.
            btnTalhao.Clicked += async (sender, e) =>
            {
                if (!App.Respondendo.CD_PLANTIO.HasValue)
                {
                    App.pageModal = this;
                    await App.Navegador.Navigation.PushModalAsync(new TalhaoModalPage(), true);
                }
                else
                {
                    lbTalhao.Text = AppResources.selecioneUmTalhao;
                    btnTalhao.Text = "+";
                    App.Respondendo.CD_PLANTIO = null;
                    Listar();
                }
            };
            lbTalhao = new Label
            {
                Text = AppResources.selecioneUmTalhao,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                TextColor = Color.White
            };
            abTalhao = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The button sits at x 0 with width 45, and the label starts at x 50 with width 250,
            // so they do not overlap.
            AbsoluteLayout.SetLayoutBounds(btnTalhao, new Rectangle(0, 0, 45, 50));
            AbsoluteLayout.SetLayoutBounds(lbTalhao, new Rectangle(50, 0, 250, 50));

            abTalhao.Children.Add(lbTalhao);
            abTalhao.Children.Add(btnTalhao);

            btnOperacao = new Button
            {
                BackgroundColor = Color.Transparent,
                Text = "+",
                FontSize = 14,
                TextColor = Color.White,
                Margin = -3
            };
            // Same toggle as the stand button, but for the inventory-type filter and its modal.
            btnOperacao.Clicked += async (sender, e) =>
            {
                if (!App.Respondendo.CD_OBJETIVO_MEDICAO.HasValue)
                {
                    App.pageModal = this;
                    await App.Navegador.Navigation.PushModalAsync(new OperacaoModalPage(), true);
                }
                else
                {
                    // The prompt is rebuilt from tituloLbOperacao, so a language change made by
                    // atualizarIdioma shows up here.
                    lbOperacao.Text = AppResources.selecioneUm + " " + tituloLbOperacao;
                    btnOperacao.Text = "+";
                    App.Respondendo.CD_OBJETIVO_MEDICAO = null;
                    Listar();
                }
            };
            lbOperacao = new Label
            {
                Text = AppResources.selecioneUm + " " + tituloLbOperacao,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                TextColor = Color.White
            };
            abOperacao = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            labelPkAgrupamento = new Label
            {
                Text = AppResources.grouped,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,

            };

            btnTalhao.IsVisible = false;
            btnOperacao.IsVisible = false;
            abOperacao.IsVisible = false;
            abTalhao.IsVisible = false;
            AbsoluteLayout.SetLayoutBounds(btnOperacao, new Rectangle(0, 0, 45, 25));
            AbsoluteLayout.SetLayoutBounds(lbOperacao, new Rectangle(50, 0, 250, 25));
            abOperacao.Children.Add(lbOperacao);
            abOperacao.Children.Add(btnOperacao);
            // From top to bottom: the grouping row, the stand filter bar, the type filter bar, the
            // show-all checkbox, the inline loading view and the list.
            conteudo = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            labelPkAgrupamento,
                            pkAgrupamento
                        }
                    },
                    new StackLayout {
                        Padding = 5,
                        BackgroundColor = Color.FromHex("6D9CC3"),
                        Orientation = StackOrientation.Vertical,
                        Children =
                        {
                            abTalhao
                        }
                    },
                    new StackLayout {
                        Padding = 5,
                        BackgroundColor = Color.FromHex("6dc3c1"),
                        Orientation = StackOrientation.Vertical,
                        Children =
                        {
                            abOperacao
                        }
                    },
                    ckVisualizarTodas,
                    load,
                    listaObjetivo
                }
            };
            var layoutEmColunas = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    conteudo,
                    btnNovaMedicao
                }
            };
            AbsoluteLayout.SetLayoutFlags(btnNovaMedicao, Xamarin.Forms.AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(btnNovaMedicao, new Rectangle(.90, .90, 100, 100));
            // With the back button hidden and OnBackButtonPressed returning true, this page cannot
            // be left by going back.
            NavigationPage.SetHasBackButton(this, false);
            setConteudo("", layoutEmColunas);
        }

        /// <summary>
        /// Appends to the shared listaOriginal that ItemObjetivo uses for row colours.
        /// </summary>
        public void AddListaMedicao(SPP_MEDICOES med)
        {
            listaOriginal.Add(med);
        }

        /// <summary>
        /// Reloads the list. It reads all measurements off the UI thread, then applies in order the
        /// search text, the stand filter, the type filter and the finished filter. It sorts and
        /// groups by the selected key, rebuilds the id strings for the map, and binds the groups.
        /// Callers do not await it.
        /// </summary>
        public async Task Listar()
        {
            // Clearing ItemsSource and calling BeginRefresh shows the refresh indicator until
            // EndRefresh at the end.
            listaObjetivo.ItemsSource = null;
            listaObjetivo.BeginRefresh();
            var objetivos = await Task.Run(() =>
            {
                return App.Database.Get<SPP_MEDICOES>().ToList();
            });
            var medicoes = objetivos;
            // All three fields are matched case-insensitively, and one match is enough. For
            // example, the text "ord" keeps a row whose DCR_ORDEM_SERVICO contains "Ord".
            if (!string.IsNullOrEmpty(eBusca.Text) && eBusca.Text.Length >= 3)
            {
                medicoes = medicoes.Where(a =>
                                          a.ABREV_OBJETIVO_MEDICAO.ToLower().Contains(eBusca.Text.ToLower()) ||
                                          a.DCR_ORDEM_SERVICO.ToLower().Contains(eBusca.Text.ToLower()) ||
                 a.LINHATALHAO.ToLower().Contains(eBusca.Text.ToLower())).ToList();
            }
            // The stand bar is shown only while its filter is active, so the "X" button is
            // available exactly when there is a filter to clear.
            if (App.Respondendo.CD_PLANTIO.HasValue)
            {
                btnTalhao.IsVisible = true;
                abTalhao.IsVisible = true;
                medicoes = medicoes.Where(a => a.CD_PLANTIO == App.Respondendo.CD_PLANTIO).ToList();
            }
            else
            {
                btnTalhao.IsVisible = false;
                abTalhao.IsVisible = false;
            }
            if (App.Respondendo.CD_OBJETIVO_MEDICAO.HasValue)
            {
                btnOperacao.IsVisible = true;
                abOperacao.IsVisible = true;
                medicoes = medicoes.Where(a => a.CD_OBJETIVO_MEDICAO == App.Respondendo.CD_OBJETIVO_MEDICAO).ToList();
            }
            else
            {
                btnOperacao.IsVisible = false;
                abOperacao.IsVisible = false;
            }

            // PROGRESSAO is shown as progress from 0 to 1, so this keeps only unfinished rows when
            // the checkbox is off.
            if (!ckVisualizarTodas.Checked)
            {
                medicoes = medicoes.Where(a => a.PROGRESSAO < 1).ToList();
            }
            var lista = await Task.Run(() =>
            {
                // The sort key and the group key come from the same switch, so groups appear in
                // key order. Fornecedor, or any value without a case, falls back to the
                // CD_OBJETIVO_MEDICAO text.
                return from item in medicoes.OrderBy(item =>
                {
                    if (tipoAgrupamento == TipoAgrupamento.Talhao)
                    {
                        return item.LINHATALHAO;
                    }
                    else if (tipoAgrupamento == TipoAgrupamento.OrdemServico)
                    {
                        return item.DCR_ORDEM_SERVICO;
                    }
                    else if (tipoAgrupamento == TipoAgrupamento.Projeto)
                    {
                        return item.ID_PROJETO;
                    }
                    else if (tipoAgrupamento == TipoAgrupamento.Operacao)
                    {
                        return item.OBJETIVO;
                    }
                    return item.CD_OBJETIVO_MEDICAO.ToString();
                }).GroupBy(item =>
                {
                    if (tipoAgrupamento == TipoAgrupamento.Talhao)
                    {
                        return item.LINHATALHAO;
                    }
                    else if (tipoAgrupamento == TipoAgrupamento.OrdemServico)
                    {
                        return item.DCR_ORDEM_SERVICO;
                    }
                    else if (tipoAgrupamento == TipoAgrupamento.Projeto)
                    {
                        return item.ID_PROJETO;
                    }
                    else if (tipoAgrupamento == TipoAgrupamento.Operacao)
                    {
                        return item.OBJETIVO;
                    }
                    return item.CD_OBJETIVO_MEDICAO.ToString();
                })
                select new Grupo<string, SPP_MEDICOES>(item.Key, item);
            });
            var listaaux = lista;
            LISTA_TALHOES = "0";
            // Collects the CD_USO_SOLO of every listed row, in group order. For example, rows with
            // codes 5 and 7 give "0,5,7".
            this.LISTA_TALHOES = await Task.Run(() =>
             {
                 string resultado = "0";
                 foreach (var tees in from a in listaaux
                                      select a)
                 {
                     foreach (var t in tees)
                     {
                         listaOriginal.Add(t);
                         resultado += "," + t.CD_USO_SOLO;
                     }
                 }
                 return resultado;
             });

            this.LISTA_Parcelas = await Task.Run(() =>
             {
                 var medicaoParcela = App.Database.Get<SPP_MEDICOES_PARCELAS>();
                 string resultado = "0";
                 foreach (var parcela in medicaoParcela)
                 {
                     resultado += "," + parcela.CD_PARCELA;
                 }
                 return resultado;
             });

            LISTA_Parcelas_finalizadas = await Task.Run(() =>
            {
                var medicaoParcela = App.Database.Get<SPP_MEDICOES_PARCELAS>()
                                                   .Where(a => a.FLAG_FINALIZADO == "S");
                List<string> resultado = new List<string>();
                foreach (var parcela in medicaoParcela)
                {
                    resultado.Add(parcela.CD_PARCELA.ToString());
                }
                return resultado;
            });

            // The list is bound only after the id strings are rebuilt, so the map button
            // afterwards uses lists that match what is shown.
            listaObjetivo.ItemsSource = listaaux;
            listaObjetivo.EndRefresh();
        }

        /// <summary>
        /// Builds an SQL-style filter of the form " (col IN (a, b, ...))" from a comma-separated
        /// list, starting a new "OR col IN (" group every 1000 values so no single IN list has more
        /// than 1000 entries. For example, "0,12,15" with CD_PARCELA gives " (CD_PARCELA IN (0, 12,
        /// 15))". At index 1000, the trailing ", " is trimmed before the new group is opened.
        /// </summary>
        private string formatCdMedicaoInRestrictionClause(string coluna, string medicoes)
        {
            string[] cds = medicoes.Split(',');
            string resul = " (" + coluna + " IN (";
            for (int i = 0; i < cds.Length; i++)
            {
                if (i > 0 && i % 1000 == 0)
                    resul = resul.Substring(0, resul.Length - 2) + ") OR " + coluna + " IN (";
                resul += cds[i] + ", ";
            }
            // Removes the last ", " and closes both the IN list and the outer parenthesis.
            return resul.Substring(0, resul.Length - 2) + "))";
        }

        /// <summary>
        /// A named collection of measurements, where Grupo holds the group title.
        /// </summary>
        public class GrupoObjetivo : ObservableCollection<SPP_MEDICOES>
        {
            public GrupoObjetivo(string grupo)
            {
                Grupo = grupo;
            }
            public string Grupo { get; set; }

            public static IList<GrupoObjetivo> All { private set; get; }
        }

        /// <summary>
        /// Group header cell that shows the group's Key in bold on a tinted band.
        /// </summary>
        public class GrupoItemObjetivo : ViewCell
        {
            Label lbGrupo;
            StackLayout layout;
            public GrupoItemObjetivo()
            {
                lbGrupo = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 18
                };
                layout = new StackLayout
                {  // Create a Layout with padding from the edges
                    BackgroundColor = Color.FromHex("C0D5D8"),
                    Padding = new Thickness(5, 0, 5, 2),
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 60
                };
                lbGrupo.SetBinding(Label.TextProperty, "Key");
                layout.Children.Add(lbGrupo);
                View = layout;
            }
            /// <summary>
            /// Passes the group object to the inner view so that the "Key" binding resolves against
            /// it.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                View.BindingContext = this.BindingContext;
                base.OnBindingContextChanged();
            }
        }

        /// <summary>
        /// Row cell showing the icon, stand line, objective, final line, progress bar and
        /// percentage, all bound to properties of the measurement.
        /// </summary>
        public class ItemObjetivo : ViewCell
        {
            StackLayout layout;
            public ItemObjetivo()
            {
                var lbTalhao = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold
                };
                lbTalhao.SetBinding(Label.TextProperty, "LINHATALHAO");
                var lbObjetivo = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.Gray,
                    FontAttributes = FontAttributes.Bold
                };
                lbObjetivo.SetBinding(Label.TextProperty, "OBJETIVO");
                var icone = new Image
                {
                    WidthRequest = 32,
                    HeightRequest = 32,
                    BackgroundColor = Color.Transparent
                };
                icone.SetBinding(Image.SourceProperty, "ICONE");
                var lbFinal = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.Gray,
                    FontAttributes = FontAttributes.Bold
                };
                lbFinal.SetBinding(Label.TextProperty, "LINHAFINAL");
                var progresso = new ProgressBar
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                progresso.SetBinding(ProgressBar.ProgressProperty, "PROGRESSAO");
                var lbPorcentagem = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    HorizontalTextAlignment = TextAlignment.End
                };
                lbPorcentagem.SetBinding(Label.TextProperty, "PORC");
                layout = new StackLayout
                {
                    Padding = new Thickness(5, 0, 5, 2),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        icone,
                        new StackLayout
                        {
                            Orientation = StackOrientation.Vertical,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Children =
                            {
                                lbTalhao,
                                lbObjetivo,
                                lbFinal,
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Children =
                                    {
                                        progresso,
                                        lbPorcentagem
                                    }
                                }
                            }
                        }
                    }
                };
                View = layout;
            }
            /// <summary>
            /// Re-runs on every rebind because cells are recycled. It forwards the context, then
            /// colours the row by its index in listaOriginal: even indexes are white, odd ones
            /// light green. A row missing from the list gets -1, and -1 % 2 is -1 in C#, so it is
            /// green.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                try
                {
                    if (BindingContext != null)
                    {
                        View.BindingContext = BindingContext;
                    }
                    var medicao = (SPP_MEDICOES)BindingContext;
                    base.OnBindingContextChanged();
                    if (listaOriginal.Count > 0)
                    {
                        int indice = listaOriginal.IndexOf(medicao);
                        layout.BackgroundColor = indice % 2 == 0 ? Color.FromHex("ffffff") : Color.FromHex("e6ffe6");
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// The constructor's picker only produces the last four values; Listar treats any value
        /// without its own case by grouping on CD_OBJETIVO_MEDICAO.
        /// </summary>
        public enum TipoAgrupamento
        {
            Fornecedor,
            Talhao,
            OrdemServico,
            Projeto,
            Operacao
        }

        /// <summary>
        /// Registers this page in App.pageModal before opening the new-measurement screen.
        /// </summary>
        void BtnNovaMedicao_Clicked(object sender, EventArgs e)
        {
            App.pageModal = this;
            Navigation.PushAsync(new NovaMedicaoPage());
        }

        /// <summary>
        /// Runs each time the page is shown. It stops any GPS listening still running, reloads the
        /// map keys, and shows the new-measurement button only in quality mode. It handles a
        /// pending result from the map app, relists, scrolls to a newly created measurement, and
        /// reopens the variables screen after a local notification.
        /// </summary>
        protected override async void OnAppearing()
        {
            var loc = CrossGeolocator.Current;
            if (loc.IsListening)
            {
                await loc.StopListeningAsync();
            }
            base.OnAppearing();
            ckVisualizarTodas.IsVisible = true;
            try
            {
                LoadConfigGis();
                btnNovaMedicao.IsVisible = Constantes.MODOAPP == Constantes.MODO_QUALIDADE;
                // The flag is cleared before anything else so the map result is handled once; a
                // GPS fix for the current plot is then offered before its variables open.
                if (App.Respondendo.RESULTADO_DO_NORBEBEX)
                {
                    App.Respondendo.nivelTotal = "nivel2";
                    App.Respondendo.RESULTADO_DO_NORBEBEX = false;
                    await geolocation();
                    var pages = new VariaveisPage(false);
                    pages.BindingContext = App.Respondendo.MEDICAO;
                    Navigation.PushAsync(pages);
                }
                Listar();
                if (App.Respondendo.NOVA_MEDICAO != null)
                {
                    // Looks up the matching row in listaOriginal by CD_MEDICAO so that ScrollTo
                    // gets an object from the loaded list. The field is then cleared so the scroll
                    // happens once.
                    App.Respondendo.NOVA_MEDICAO = listaOriginal.FirstOrDefault(a => a.CD_MEDICAO == App.Respondendo.NOVA_MEDICAO.CD_MEDICAO);
                    listaObjetivo.ScrollTo(App.Respondendo.NOVA_MEDICAO, ScrollToPosition.Start, true);
                    App.Respondendo.NOVA_MEDICAO = null;
                }
                // A measurement opened from a local notification goes straight to its variables;
                // the flag is reset first so it triggers only once.
                if (App.Respondendo.MEDICAO != null && App.ComeLocalNotification == true)
                {
                    App.ComeLocalNotification = false;
                    App.Respondendo.nivelTotal = "nivel2";
                    var pages = new VariaveisPage(false);
                    pages.BindingContext = App.Respondendo.MEDICAO;
                    Navigation.PushAsync(pages);
                }
            }
            catch
            {

            }

            // After the first removal, later calls find no such child and change nothing.
            conteudo.Children.Remove(load);

        }

        /// <summary>
        /// Gets a GPS fix for App.Respondendo.PARCELA and, if the user confirms, stores it on the
        /// plot and on its SPP_RESULTADOS2 rows. Permission is requested if missing. Listening is
        /// started here and always stopped before the method returns.
        /// </summary>
        async Task geolocation()
        {
            PermissionStatus status = PermissionStatus.Unknown;
            status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
            if (status != PermissionStatus.Granted)
            {
                status = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();
            }
            IGeolocator locator = CrossGeolocator.Current;
            // Accuracy of 50 metres. Listening reports at most every 1000 ms and after at least 10
            // metres of movement.
            locator.DesiredAccuracy = 50;
            if (!locator.IsListening)
                await locator.StartListeningAsync(TimeSpan.FromMilliseconds(1000), 10, false);
            if (!locator.IsGeolocationEnabled || !locator.IsGeolocationAvailable)
            {
                await DisplayAlert(AppResources.alert, AppResources.gpsOff, AppResources.ok);
            }
            else
            {
                String coordX = string.Empty;
                String coordY = string.Empty;
                // Without permission no fix is read, so the coordinates stay empty and the retry
                // prompt below is reached.
                if (status == PermissionStatus.Granted)
                {

                    Position position_ = await locator.GetPositionAsync(TimeSpan.FromMilliseconds(10000));
                    position = position_;
                    // Longitude is X and latitude is Y, formatted in the current culture, which
                    // may use a comma as decimal separator.
                    coordX = position.Longitude.ToString();
                    coordY = position.Latitude.ToString();
                }
                if (!string.IsNullOrEmpty(coordX) && !string.IsNullOrEmpty(coordY))
                {

                    string sql8 = @"SELECT 
                                * 
                            FROM 
                                SPP_MEDICOES A 
                            WHERE 
                                A.CD_MEDICAO = {0} 
                            LIMIT 1";
                    // Looks up the plot's measurement and then its objective to find whether that
                    // objective wants coordinates shown in degrees and minutes.
                    sql8 = string.Format(sql8, App.Respondendo.PARCELA.CD_MEDICAO);
                    var model = App.Database.ExecuteEscalar<SPP_MEDICOES>(sql8)
                    .FirstOrDefault();

                    bool tipoCoordenadaIsMinuts = false;
                    if (!DratevikExtend.isEmptyOrNull(model))
                    {
                        string sql9 = @"SELECT 
                                * 
                            FROM 
                                SPP_OBJETIVOS_MEDICAO A 
                            WHERE 
                                A.CD_OBJETIVO_MEDICAO = {0} 
                            LIMIT 1";
                        sql9 = string.Format(sql9, model.CD_OBJETIVO_MEDICAO);
                        var objetivoModel = App.Database.ExecuteEscalar<SPP_OBJETIVOS_MEDICAO>(sql9)
                        .FirstOrDefault();

                        tipoCoordenadaIsMinuts = objetivoModel != null && objetivoModel.FLAG_TIPO_COORDENADA == FLAG_TIPO_COORDENADA_VALUES.minutos;
                    }

                    bool registrarCoordenada;
                    if (tipoCoordenadaIsMinuts == true)
                    {
                        // In minutes mode the values are shown through SexagesimalAngle, with "WE"
                        // for X and "NS" for Y; otherwise the raw decimal strings are shown.
                        registrarCoordenada = await DisplayAlert(AppResources.alert, AppResources.updateCoordinates + " X: " + SexagesimalAngle.FromDouble(Convert.ToDecimal(coordX)).ToString("WE") + " - Y: " + SexagesimalAngle.FromDouble(Convert.ToDecimal(coordY)).ToString("NS") + " ?", AppResources.yes, AppResources.no);
                    }
                    else
                    {
                        registrarCoordenada = await DisplayAlert(AppResources.alert, AppResources.updateCoordinates + " X: '" + coordX + "' Y: '" + coordY + "' ?", AppResources.yes, AppResources.no);
                    }


                    if (registrarCoordenada)
                    {
                        App.Respondendo.PARCELA.COORD_X = coordX;
                        App.Respondendo.PARCELA.COORD_Y = coordY;
                        App.Database.UpdateTable(App.Respondendo.PARCELA);

                        // Commas are replaced with dots for this SQL text, while the plot record
                        // above keeps the culture-formatted strings. Rows are matched on the
                        // planting, measurement and plot IDs.
                        string sql = "update SPP_RESULTADOS2 set CORD_X = '" + coordX.Replace(",", ".") + "' , CORD_Y= '" + coordY.Replace(",", ".") + "' where CD_MEDICAO_PLANTIO = " + App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO + " and CD_MEDICAO        = " + App.Respondendo.MEDICAO.CD_MEDICAO + " and CD_MEDICAO_PARCELA =" + App.Respondendo.PARCELA.CD_MEDICAO_PARCELA;
                        App.Database.ExecuteEscalar<SPP_RESULTADOS2>(sql);

                    }

                }
                else
                {
                    // No fix was obtained. If the user answers no, listening is stopped and the
                    // whole method runs again; answering yes gives up.
                    if (!await DisplayAlert(AppResources.alert, AppResources.gpsCoord + " ", AppResources.yes, AppResources.no))
                    {
                        if (locator.IsListening)
                        {
                            await locator.StopListeningAsync();
                        }
                        await geolocation();
                    }
                }
            }
            if (locator.IsListening)
            {
                await locator.StopListeningAsync();
            }
        }

        /// <summary>
        /// Relists on each keystroke; see Listar for the three-character search rule.
        /// </summary>
        private void EBusca_TextChanged(object sender, TextChangedEventArgs e)
        {
            Listar();
        }

        /// <summary>
        /// Returning true consumes the hardware back press.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        /// <summary>
        /// Copies the map keys from local preferences into Constantes, using "" when a key is
        /// missing. Any error is swallowed and the previous values are kept.
        /// </summary>
        private void LoadConfigGis()
        {
            try
            {
                var prefs = DependencyService.Get<iPreferenciasLocais>();
                Constantes.application_key = prefs.obtemPreferencia("application_key", "");
                Constantes.client_key = prefs.obtemPreferencia("client_key", "");
            }
            catch
            {

            }
        }

        /// <summary>
        /// Reapplies the localized texts after a language change. Picker items are replaced by
        /// index rather than re-added, so the index-to-grouping mapping stays the same.
        /// </summary>
        public void atualizarIdioma()
        {
            lbTitulo.Text = AppResources.listWorkOrder;
            labelPkAgrupamento.Text = AppResources.grouped;
            tituloLbOperacao = AppResources.typeOfInventory;
            ckVisualizarTodas.DefaultText = AppResources.viewAll + "/" + AppResources.finalized;
            pkAgrupamento.Title = AppResources.grouped;
            pkAgrupamento.Items[0] = AppResources.orderOfService;
            pkAgrupamento.Items[1] = AppResources.project;
            pkAgrupamento.Items[2] = AppResources.stand;
            pkAgrupamento.Items[3] = AppResources.typeOfInventory;
        }
    }
}
