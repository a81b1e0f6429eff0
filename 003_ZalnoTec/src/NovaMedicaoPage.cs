/*
 * Builds a new quality measurement record from a chain of cascading pickers: process, supplier,
 * operation, quality model, optional management unit, region, project and stand line. Each
 * picker's selection handler clears the pickers below it and refills the next one from local
 * `App.Database` tables. A process matched by the `PROCESSO_TRANSPORTE` constant takes a different
 * path: management units are offered, and plantings are not narrowed through programmed
 * operations. Saving resolves the planting, operation and service order, gives new codes as the
 * stored maximum plus one, refuses duplicates, and may add a level-3 plot carrying the last GPS
 * fix. A search button opens `TalhaoPage` modally, and the planting it sends back is preselected
 * when this page reappears.
 */
using Acr.UserDialogs;
using ZalnoTec.BO;
using ZalnoTec.Model;
using ZalnoTec.Pages;
using ZalnoTec.Resx;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZalnoTec
{
    public class NovaMedicaoPage : PagePadrao
    {

        /// <summary>
        /// Active plantings allowed by the current process, supplier and operation, built by
        /// `GetListPlantios`. The region handler, `PreencheRegiao` and the search button rebuild
        /// it. The project handler only builds it when it is still null, so it normally reuses the
        /// list the region step made.
        /// </summary>
        public List<SPP_PLANTIOS> listPlantios { get; set; }

        /// <summary>
        /// Each picker is refilled only by the selection handler of the picker above it, so the
        /// order of selection follows the layout order.
        /// </summary>
        Picker pkOperacao,
            pkModeloQualidade,
            pkRegiao,
            pkTalhao,
            pkProcesso,
            pkFornecedor,
            pkProjeto,
            pkUnidGestao;
        Label lblUg;

        /// <summary>
        /// Longitude and latitude as strings, written by the position handler and copied into the
        /// level-3 plot on save. They stay null until a position has arrived.
        /// </summary>
        string cordx, cordy;
        /// <summary>
        /// Kept so the same delegate can be detached from the shared locator in `getGeo` and
        /// `OnDisappearing`.
        /// </summary>
        EventHandler<PositionEventArgs> positionHandler;
        /// <summary>
        /// Planting code sent back by `TalhaoPage` through `MessagingCenter`. `OnAppearing` reads
        /// it to preselect pickers, and `OnDisappearing` clears it.
        /// </summary>
        int? CD_PLANTIO_MEDICAO;

        public NovaMedicaoPage()
        {
            pkOperacao = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Holds `CD_OPERACAO` codes in the same order as the descriptions added to the
            // operation picker, and is refilled with it.
            List<int> listaOperacoes = new List<int>();

            pkProcesso = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            pkFornecedor = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            lblUg = new Label { Text = AppResources.UG + ":" };

            // The process list is loaded once, at construction, and is never refilled.
            foreach (var x in new NovaMedicaoBO().getProcessos())
            {
                pkProcesso.Items.Add(x.PROCESSO);
            }

            // The lambda uses pickers that are only created further down the constructor. This
            // works because the handler cannot run until the user picks a process, and by then
            // every field is assigned.
            pkProcesso.SelectedIndexChanged += (sender, e) =>
            {
                pkFornecedor.Items.Clear();
                pkOperacao.Items.Clear();
                pkModeloQualidade.Items.Clear();
                pkRegiao.Items.Clear();
                pkProjeto.Items.Clear();
                pkTalhao.Items.Clear();
                pkUnidGestao.Items.Clear();

                // Clearing the supplier items above can leave the supplier picker with no
                // selection, which is why the supplier handler checks `SelectedIndex` before
                // reading it.
                var aux = pkProcesso.Items[pkProcesso.SelectedIndex].ToString();
                var objetivosProcessoSelecionado = App.Database.Get<SPP_OBJETIVOS_MEDICAO>().Where(a => a.PROCESSO == aux).ToList();
                // The process code comes from the first objective row carrying this process name,
                // or is 0 when there is none.
                var processo = ObjetivoProcesso(objetivosProcessoSelecionado);

                // Suppliers are listed once per `cdProcesso_cdFornecedor` value among the service
                // orders of the process.
                foreach (var r in App.Database.Get<SPP_ORDEM_SERVICO_QUALI>().Where(a => a.CD_PROCESSO == processo).ToList().GroupBy(w => w.cdProcesso_cdFornecedor).Select(a => a.First()))
                {
                    pkFornecedor.Items.Add(r.cdProcesso_cdFornecedor);
                }
            };

            pkFornecedor.SelectedIndexChanged += (sender, e) =>
            {
                pkOperacao.Items.Clear();
                pkModeloQualidade.Items.Clear();
                pkRegiao.Items.Clear();
                pkProjeto.Items.Clear();
                pkTalhao.Items.Clear();
                listaOperacoes.Clear();
                pkUnidGestao.Items.Clear();
                // The management-unit picker is hidden here and shown again only by
                // `PreencheUnidadeGestao`, in the transport branch.
                lblUg.IsVisible = pkUnidGestao.IsVisible = false;

                var aux = pkProcesso.Items[pkProcesso.SelectedIndex].ToString();

                if (pkFornecedor.SelectedIndex >= 0)
                {
                    var pkFornecedorValue = pkFornecedor.Items[pkFornecedor.SelectedIndex].ToString();

                    var objetivosProcessoSelecionado = App.Database.Get<SPP_OBJETIVOS_MEDICAO>().Where(a => a.PROCESSO == aux).ToList();
                    var processo = ObjetivoProcesso(objetivosProcessoSelecionado);
                    var listOS = App.Database.Get<SPP_ORDEM_SERVICO_QUALI>().Where(a => a.CD_PROCESSO == processo && a.cdProcesso_cdFornecedor == pkFornecedorValue).ToList();

                    // Operations are first limited to those whose measurement objective belongs to
                    // the selected process.
                    var objetivos = App.Database.Get<SPP_OPERACOES>().Where(a => objetivosProcessoSelecionado.Any(b => b.CD_OBJETIVO_MEDICAO == a.CD_OBJETIVO_MEDICAO));

                    // For the transport process, operations are not narrowed by programmed
                    // operations; the supplier's service orders fill the management-unit picker
                    // instead.
                    if (ValidaProcessoTransporte(processo))
                    {
                        PreencheUnidadeGestao(listOS);
                    }
                    else
                    {
                        var listOP = App.Database.Get<PLA_OPERACAO_PROGRAMADA>().Where(a => a.CD_PROCESSO == processo && listOS.Any(b => b.CD_ORDEM_SERVICO == a.CD_ORDEM_SERVICO)).ToList();
                        // Keeps only operations that are programmed under one of the supplier's
                        // service orders for this process.
                        objetivos = objetivos.Where(a => listOP.Any(c => c.CD_OPERACAO == a.CD_OPERACAO));
                    }

                    // Operations are deduplicated by description, and only the first row per
                    // description is kept. A description is offered only if that first row has
                    // `FLAG_QUALIDADE` "S". For example, two "X" rows whose first has "N" make "X"
                    // absent even if the second has "S".
                    foreach (var x in objetivos.ToList().GroupBy(a => a.DCR_OPERACAO).Select(a => a.First()))
                    {
                        if (x.FLAG_QUALIDADE == "S")
                        {
                            pkOperacao.Items.Add(x.DCR_OPERACAO);
                            listaOperacoes.Add(x.CD_OPERACAO);
                        }
                    }
                }
            };

            pkModeloQualidade = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            pkRegiao = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            pkProjeto = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            pkUnidGestao = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Refills quality models for the chosen operation description, one per
            // `cdObjetivoDescricao`, and then refills regions.
            pkOperacao.SelectedIndexChanged += (sender, e) =>
            {
                pkModeloQualidade.Items.Clear();
                pkRegiao.Items.Clear();
                pkProjeto.Items.Clear();
                pkTalhao.Items.Clear();
                // The item count is checked because this handler can run after the operation items
                // were cleared by an upstream picker.
                if (pkOperacao.Items.Count() != 0)
                {
                    var aux = pkOperacao.Items[pkOperacao.SelectedIndex].ToString();

                    foreach (var x in App.Database.Get<SPP_OPERACOES>().Where(a => a.DCR_OPERACAO == aux).GroupBy(a => a.cdObjetivoDescricao).Select(a => a.First()).ToList())
                    {
                        pkModeloQualidade.Items.Add(x.cdObjetivoDescricao);
                    }
                }

                // `PreencheRegiao` runs even when the operation list is empty; it does nothing
                // unless both supplier and operation are selected.
                PreencheRegiao();
            };

            pkRegiao.SelectedIndexChanged += PkRegiao_SelectedIndexChanged;
            pkProjeto.SelectedIndexChanged += PkProjeto_SelectedIndexChanged;

            pkTalhao = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Region, project and stand pickers start disabled.
            pkRegiao.IsEnabled = pkProjeto.IsEnabled = pkTalhao.IsEnabled = false;

            var btnSalvar = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.FromHex("f4af69"),
                TextColor = Color.White,
                Text = ZalnoTec.Resx.AppResources.saveMeasurement,
                BorderRadius = 10
            };
            var btnBusca = new Button
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.FromHex("4286f4"),
                TextColor = Color.White,
                Text = "          " + ZalnoTec.Resx.AppResources.searchFarm + "          ",
                BorderRadius = 10
            };
            // Save handler: validates the selections, resolves the related rows, writes the
            // measurement and possibly a plot, then pops the page.
            btnSalvar.Clicked += async (sender, e) =>
            {
                // Process is not checked directly here; a supplier can only be selected after a
                // process has been picked.
                if (pkTalhao.SelectedIndex >= 0 && pkRegiao.SelectedIndex >= 0 && pkOperacao.SelectedIndex >= 0 && pkModeloQualidade.SelectedIndex >= 0 && pkFornecedor.SelectedIndex >= 0)
                {
                    var ID_REGIAO = pkRegiao.Items[pkRegiao.SelectedIndex];
                    var OPERACAO = pkOperacao.Items[pkOperacao.SelectedIndex];
                    var OBJETIVO_MEDICAO = pkModeloQualidade.Items[pkModeloQualidade.SelectedIndex];
                    var fornecedorSelecionado = pkFornecedor.Items[pkFornecedor.SelectedIndex];
                    var talhaoLinha = pkTalhao.Items[pkTalhao.SelectedIndex];

                    var lstPlantio = App.Database.Get<SPP_PLANTIOS>().Where(a => a.ID_REGIAO == ID_REGIAO && a.LINHATALHAO == talhaoLinha).ToList();

                    // Of the plantings on the chosen region and stand line, the first with
                    // `EST_REG` "A" is used.
                    var plantio = lstPlantio.Where(a => a.EST_REG == "A").FirstOrDefault();

                    // Operation and objective are both looked up in `SPP_OPERACOES` by their
                    // displayed text; `First` throws if the text has no match.
                    var operacao = App.Database.Get<SPP_OPERACOES>().First(a => a.DCR_OPERACAO == OPERACAO);
                    var objMedicao = App.Database.Get<SPP_OPERACOES>().First(a => a.cdObjetivoDescricao == OBJETIVO_MEDICAO);
                    // New codes are the current maximum plus one. For example, a stored maximum
                    // `CD_MEDICAO` of 41 gives 42. `CD_MEDICAO_PLANTIO` is derived the same way,
                    // independently.
                    var CD_MEDICAO = Convert.ToInt32(App.Database.Get<SPP_MEDICOES>().Max(t => t.CD_MEDICAO)) + 1;
                    var CD_MEDICAO_PLANTIO = Convert.ToInt32(App.Database.Get<SPP_MEDICOES>().Max(t => t.CD_MEDICAO_PLANTIO)) + 1;

                    var auxProcesso = pkProcesso.Items[pkProcesso.SelectedIndex].ToString();
                    var objetivosProcessoSelecionado = App.Database.Get<SPP_OBJETIVOS_MEDICAO>().Where(a => a.PROCESSO == auxProcesso).ToList();
                    var cdProcesso = ObjetivoProcesso(objetivosProcessoSelecionado);

                    SPP_ORDEM_SERVICO_QUALI os;

                    // For the transport process, the service order is the one matching process,
                    // supplier and the chosen management unit, so a unit must be selected.
                    if (ValidaProcessoTransporte(cdProcesso))
                    {
                        if(pkUnidGestao.SelectedIndex < 0)
                        {
                            await DisplayAlert(AppResources.requiredFields, AppResources.requiredFieldsMessage, AppResources.ok);
                            return;
                        }

                        var cdAbrev_UnidadeGestao = pkUnidGestao.Items[pkUnidGestao.SelectedIndex];
                        os = App.Database.Get<SPP_ORDEM_SERVICO_QUALI>().Where(a => a.CD_PROCESSO == cdProcesso && a.cdProcesso_cdFornecedor == fornecedorSelecionado && a.cdAbrev_UnidadeGestao == cdAbrev_UnidadeGestao).FirstOrDefault();
                    }
                    else
                    {
                        // Otherwise, the service order comes from a programmed operation that
                        // matches the process, the operation code and one of the supplier's
                        // service orders. It must also match a land-use code of the plantings on
                        // the chosen stand line.
                        var listOS = App.Database.Get<SPP_ORDEM_SERVICO_QUALI>().Where(a => a.CD_PROCESSO == cdProcesso && a.cdProcesso_cdFornecedor == fornecedorSelecionado).ToList();

                        var cdOperacao = 0;

                        if (operacao != null)
                        {
                            cdOperacao = operacao.CD_OPERACAO;
                        }

                        var operacaoProgramada = App.Database.Get<PLA_OPERACAO_PROGRAMADA>().Where(a => a.CD_PROCESSO == cdProcesso && a.CD_OPERACAO == cdOperacao && listOS.Any(b => b.CD_ORDEM_SERVICO == a.CD_ORDEM_SERVICO) && lstPlantio.Any(p => p.CD_USO_SOLO == a.CD_USO_SOLO)).FirstOrDefault();

                        if (operacaoProgramada == null)
                        {
                            await DisplayAlert(AppResources.requiredFields, AppResources.requiredFieldsMessage, AppResources.ok);
                            return;
                        }

                        os = listOS.Where(a => a.CD_ORDEM_SERVICO == operacaoProgramada.CD_ORDEM_SERVICO).FirstOrDefault();
                    }

                    // Either branch can end with no service order; the same required-fields alert
                    // is shown, and nothing is saved.
                    if (os == null)
                    {
                        await DisplayAlert(AppResources.requiredFields, AppResources.requiredFieldsMessage, AppResources.ok);
                        return;
                    }

                    // Supplier and management unit come from the resolved service order, while
                    // `CD_ORDEM_SERVICO` itself is stored as 0.
                    var medicao = new SPP_MEDICOES
                    {
                        Id = 0,
                        CD_TALHAO = plantio.CD_TALHAO,
                        CD_MEDICAO = CD_MEDICAO,
                        CD_PLANTIO = plantio.CD_PLANTIO,
                        CD_USO_SOLO = plantio.CD_USO_SOLO,
                        CD_PRESCRICAO = operacao.CD_PRESCRICAO,
                        CD_ORDEM_SERVICO = 0,
                        CD_MEDICAO_PLANTIO = CD_MEDICAO_PLANTIO,
                        CD_OBJETIVO_MEDICAO = objMedicao.CD_OBJETIVO_MEDICAO,                        
                        ID_REGIAO = plantio.ID_REGIAO,
                        ID_PROJETO = plantio.ID_PROJETO,
                        CD_PROGRAM_MEDICAO = 0,
                        DCR_PROGRAM_MEDICAO = "QUALIDADE",
                        DCR_ORDEM_SERVICO = "QUALIDADE",
                        CD_FORNECEDOR = os.CD_FORNECEDOR,
                        CD_UNIDADE_GESTAO = os.CD_UNIDADE_GESTAO,                        
                        ABREV_OBJETIVO_MEDICAO = objMedicao.ABREV_OBJETIVO_MEDICAO
                    };
                    // Stored as `DateTime.Now.ToString()`, so the text format follows the device's
                    // current culture.
                    medicao.DATA_PREV = DateTime.Now.ToString();
                    medicao.NUM_PARCELAS_PREV = 0;
                    

                    // A measurement counts as a duplicate when one already exists for the same
                    // stand, objective, region and project; then the duplicate alert is shown and
                    // nothing is written.
                    if (!App.Database.Get<SPP_MEDICOES>().Any(a => a.CD_TALHAO == medicao.CD_TALHAO
                            && a.CD_OBJETIVO_MEDICAO == objMedicao.CD_OBJETIVO_MEDICAO && a.ID_REGIAO == plantio.ID_REGIAO && a.ID_PROJETO == plantio.ID_PROJETO))
                    {
                        try
                        {
                            // The value returned by `Save` is kept as the record's `Id`.
                            medicao.Id = App.Database.Save(medicao);
                        }
                        catch (Exception ex)
                        {
                            await DisplayAlert(AppResources.erro, ex.Message, AppResources.ok);
                            return;
                        }


                        // A plot is added only when the new measurement has no plots yet and no
                        // objective row for this objective has a `CD_NIVEL` other than 3.
                        if (App.Database.Get<SPP_MEDICOES_PARCELAS>().Count(a => a.CD_MEDICAO == medicao.CD_MEDICAO) == 0
                            && App.Database.Get<SPP_OBJETIVOS_MEDICAO>().Count(a => a.CD_OBJETIVO_MEDICAO == objMedicao.CD_OBJETIVO_MEDICAO && a.CD_NIVEL != 3) == 0)
                        {
                            var rand = new Random();
                            // `Random.Next(999, 2000)` yields a plot code from 999 to 1999
                            // inclusive.
                            int cdParcela = rand.Next(999, 2000);

                            try
                            {
                                // `COORD_X` and `COORD_Y` take whatever the last position update
                                // wrote, which may still be null.
                                var parcela = new SPP_MEDICOES_PARCELAS
                                {
                                    CD_PARCELA = cdParcela,
                                    CD_MEDICAO = medicao.CD_MEDICAO,
                                    CD_MEDICAO_PARCELA = new SPP_MEDICOES_PARCELAS().LAST_CD(),
                                    Id = 0,
                                    CD_MEDICAO_PLANTIO = CD_MEDICAO_PLANTIO,
                                    NRO_PARCELA = "NIVEL 3",
                                    NOM_FORMA_PARCELA = "NIVEL 3",
                                    AREA_PARCELA = 0,
                                    COORD_X = cordx,
                                    COORD_Y = cordy,
                                    FLAG_REMEDICAO = "N",
                                    FLAG_FINALIZADO = "N",
                                    CD_UNIDADE_GESTAO = medicao.CD_UNIDADE_GESTAO
                                };

                                parcela.Id = App.Database.Save(parcela);
                            }
                            catch (Exception ex)
                            {
                                // A failed plot save only shows a warning; the measurement is
                                // already saved, and the page still publishes it and pops.
                                DisplayAlert(AppResources.aviso, ex.Message, AppResources.ok);
                            }
                        }

                        // This passes the new record to whatever screen reads App.Respondendo
                        // after this page is popped.
                        App.Respondendo.NOVA_MEDICAO = medicao;

                        // Popping happens only after a successful save; every alert path above
                        // leaves the page open for correction.
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert(AppResources.duplicateMeasurement, AppResources.duplicateMeasurementMessage, AppResources.ok);
                    }
                }
                else
                {
                    await DisplayAlert(AppResources.requiredFields, AppResources.requiredFieldsMessage, AppResources.ok);
                }
            };

            // Search button: see `BtnBuscarTalhao_Clicked` for the process precondition and the
            // message subscription.
            btnBusca.Clicked += BtnBuscarTalhao_Clicked;

            
            // The controls are stacked in the order of the picker cascade, with the stand search
            // placed before the region, project and stand pickers it can fill.
            var stack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10),
                Children = {
                    new Label { Text = ZalnoTec.Resx.AppResources.processo + ":"},
                    pkProcesso,
                    new Label { Text = ZalnoTec.Resx.AppResources.fornecedor + ":"},
                    pkFornecedor,
                    new Label { Text = AppResources.selectOperation + ":" },
                     pkOperacao,
                    new Label { Text = AppResources.selectQuality + ":" },
                    pkModeloQualidade,
                    lblUg,
                    pkUnidGestao,
                    btnBusca,
                    new Label { Text = AppResources.selectRegion + ":" },
                    pkRegiao,
                    new Label { Text = AppResources.selectProject + ":" },
                    pkProjeto,
                    new Label { Text = AppResources.selectFilteringStand},
                    pkTalhao,
                    btnSalvar
                }
            };

            ScrollView sv = new ScrollView
            {
                IsClippedToBounds = false,
                Content = stack,
                VerticalOptions = LayoutOptions.FillAndExpand

            };

            // `setConteudo` and `eBusca` belong to the base page `PagePadrao`; the base page's
            // `eBusca` element is hidden here.
            setConteudo(AppResources.newMesuarement, sv);
            eBusca.IsVisible = false;
        }

        /// <summary>
        /// Fills stand lines for the chosen project, one per `LINHATALHAO` and sorted. Only
        /// plantings present in `listPlantios` are used, so the earlier pickers still constrain the
        /// stands offered.
        /// </summary>
        void PkProjeto_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (pkProjeto.Items.Count > 0 && pkProjeto.SelectedIndex >= 0)
                {
                    // The list is built here only if no earlier step built it.
                    if (listPlantios == null)
                    {
                        listPlantios = GetListPlantios();
                    }
                    var projeto = pkProjeto.Items[pkProjeto.SelectedIndex];
                    if (pkTalhao.Items.Count() != 0)
                    {
                        pkTalhao.Items.Clear();
                    }

                    // Plantings are matched to `listPlantios` by `CD_PLANTIO`. For example, if a
                    // project has lines L1, L1 and L2 and all three are allowed, the picker shows
                    // L1 and L2.
                    foreach (var x in App.Database.Get<SPP_PLANTIOS>().Where(a => a.ID_PROJETO == projeto && listPlantios.Any(b => b.CD_PLANTIO == a.CD_PLANTIO)).GroupBy(a => a.LINHATALHAO).Select(a => a.First()).ToList().OrderBy(a => a.LINHATALHAO))
                    {
                        pkTalhao.Items.Add(x.LINHATALHAO);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in an alert, without awaiting it, instead of escaping the event
                // handler.
                DisplayAlert(AppResources.erro, ex.Message, AppResources.ok);
            }
        }

        /// <summary>
        /// Rebuilds `listPlantios` and lists each project of the chosen region that occurs among
        /// the allowed plantings.
        /// </summary>
        void PkRegiao_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (pkRegiao.Items.Count > 0 && pkRegiao.SelectedIndex >= 0)
                {
                    listPlantios = GetListPlantios();
                    var regiaoSelecionada = pkRegiao.Items[pkRegiao.SelectedIndex];

                    // Projects are matched to `listPlantios` by `ID_PROJETO` only, so any planting
                    // of an allowed project counts. Rows with a blank region are skipped.
                    var listaPlantios = App.Database.Get<SPP_PLANTIOS>().Where(a => !string.IsNullOrWhiteSpace(a.ID_REGIAO) && a.ID_REGIAO.Equals(regiaoSelecionada) && listPlantios.Any(b => b.ID_PROJETO == a.ID_PROJETO)).ToList().GroupBy(a => a.ID_PROJETO);
                    pkProjeto.Items.Clear();

                    foreach (var x in listaPlantios)
                    {
                        pkProjeto.Items.Add(x.FirstOrDefault().ID_PROJETO);
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayAlert(AppResources.erro, ex.Message, AppResources.ok);
            }
        }

        /// <summary>
        /// Requires a process, subscribes to the planting message before pushing the modal page so
        /// its reply is received, and refreshes `listPlantios` for the search page.
        /// </summary>
        private async void BtnBuscarTalhao_Clicked(object sender, EventArgs e)
        {
            if(pkProcesso.SelectedIndex == -1)
            {
                await DisplayAlert(AppResources.erro, AppResources.selectProcess, AppResources.ok);
                return;
            }

            AssinarMensagem();
            listPlantios = GetListPlantios();
            TalhaoPage talhao = new TalhaoPage(this);
            await Navigation.PushModalAsync(talhao);
        }

        /// <summary>
        /// With `termina` true it only stops listening. Otherwise it starts location updates and
        /// attaches one handler, which stores the first position it receives and then stops
        /// listening.
        /// </summary>
        public async Task getGeo(bool termina = false)
        {
            var locator = CrossGeolocator.Current;
            if (termina == true)
            {
                await locator.StopListeningAsync();
                return;
            }
            // Listening starts if geolocation is either enabled or available; when neither holds,
            // no handler is attached and the coordinates keep their previous values.
            if (locator.IsGeolocationEnabled || locator.IsGeolocationAvailable)
            {

                locator.DesiredAccuracy = 10;

                // Updates are requested at least 1000 ms and 10 units of distance apart, without
                // heading.
                await locator.StartListeningAsync(TimeSpan.FromMilliseconds(1000), 10, false);


                // The handler from an earlier call is removed before a new one is added, so the
                // shared locator holds at most one handler from this page.
                if (positionHandler != null)
                    locator.PositionChanged -= positionHandler;
                positionHandler = (sender, e) =>
                {
                    var position = e.Position;


                    cordx = Convert.ToString(position.Longitude);
                    cordy = Convert.ToString(position.Latitude);
                    // `StopListeningAsync` is not awaited, so this handler may still receive an
                    // update queued before the stop takes effect.
                    locator.StopListeningAsync();

                };
                locator.PositionChanged += positionHandler;
            }
        }

        /// <summary>
        /// Handles the hardware back button by popping this page and returning true, so the default
        /// back handling does not run as well.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopAsync();
            return true;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Stores the `CD_PLANTIO` of the sending `TalhaoPage` each time the "CD_PLANTIO_MEDICAO"
        /// message arrives.
        /// </summary>
        private void AssinarMensagem()
        {
            MessagingCenter.Subscribe<TalhaoPage>(this, "CD_PLANTIO_MEDICAO", (sender) =>
            {
                this.CD_PLANTIO_MEDICAO = sender.CD_PLANTIO;
            });
        }

        /// <summary>
        /// Removes the subscription made in `AssinarMensagem`, so later messages no longer change
        /// the pending planting.
        /// </summary>
        private void CancelarAssinaturaMensagem()
        {
            MessagingCenter.Unsubscribe<TalhaoPage>(this, "CD_PLANTIO_MEDICAO");
        }

        /// <summary>
        /// Starts location updates without awaiting them. If a planting came back from the search
        /// page, it unsubscribes and selects region, project and stand by value.
        /// </summary>
        protected override async void OnAppearing()
        {
            getGeo();

            //verifica se existe medicao nova para pre-preencher
            if (this.CD_PLANTIO_MEDICAO != null)
            {
                try
                {
                    // `FirstOrDefault` gives null for an unknown code; the next lines then throw,
                    // and the catch shows the error.
                    var planMedicao = App.Database.Get<SPP_PLANTIOS>().Where(a => a.CD_PLANTIO == this.CD_PLANTIO_MEDICAO).FirstOrDefault();
                    CancelarAssinaturaMensagem();
                    // Order matters: setting the region runs its handler, which fills the
                    // projects, and the project handler fills the stands. The later selections
                    // only work after those lists have been filled.
                    pkRegiao.SelectedItem = planMedicao.ID_REGIAO;
                    pkProjeto.SelectedItem = planMedicao.ID_PROJETO;
                    pkTalhao.SelectedItem = planMedicao.LINHATALHAO;
                }
                catch (Exception ex)
                {
                   await DisplayAlert(AppResources.erro, ex.Message, AppResources.ok);
                }

                base.OnAppearing();
            }

            base.OnAppearing();
        }

        /// <summary>
        /// Clears the pending planting, stops location updates and detaches the position handler,
        /// so the shared locator no longer calls into this page.
        /// </summary>
        protected override void OnDisappearing()
        {
            CD_PLANTIO_MEDICAO = null;
            base.OnDisappearing();
            CrossGeolocator.Current.StopListeningAsync();
            if (positionHandler != null)
            {
                CrossGeolocator.Current.PositionChanged -= positionHandler;
                positionHandler = null;
            }
        }

        /// <summary>
        /// Returns the `CD_PROCESSO` of the first objective row, or 0 for an empty list.
        /// </summary>
        private int ObjetivoProcesso(List<SPP_OBJETIVOS_MEDICAO> listObjetivoMedicao)
        {
            int CdProcess = 0;
            var objetivoSelecionado = listObjetivoMedicao.FirstOrDefault();
            if (objetivoSelecionado != null)
            {
                CdProcess = objetivoSelecionado.CD_PROCESSO;
            }

            return CdProcess;
        }

        /// <summary>
        /// Returns the active plantings allowed by the current choices. The list is empty with no
        /// process, or, for a non-transport process, with no supplier or operation selected. For
        /// the transport process every active planting qualifies.
        /// </summary>
        List<SPP_PLANTIOS> GetListPlantios()
        {
            if (pkProcesso.SelectedIndex == -1)
            {
                return new List<SPP_PLANTIOS>();
            }

            var query = App.Database.Get<SPP_PLANTIOS>();
            var auxProcesso = pkProcesso.Items[pkProcesso.SelectedIndex].ToString();
            var objetivosProcessoSelecionado = App.Database.Get<SPP_OBJETIVOS_MEDICAO>().Where(a => a.PROCESSO == auxProcesso).ToList();

            var cdProcesso = ObjetivoProcesso(objetivosProcessoSelecionado);

            if (!ValidaProcessoTransporte(cdProcesso))
            {
                if(pkFornecedor.SelectedIndex < 0 || pkOperacao.SelectedIndex < 0)
                {
                    return new List<SPP_PLANTIOS>();
                }

                var pkFornecedorValue = pkFornecedor.Items[pkFornecedor.SelectedIndex].ToString();

                var listOS = App.Database.Get<SPP_ORDEM_SERVICO_QUALI>().Where(a => a.CD_PROCESSO == cdProcesso && a.cdProcesso_cdFornecedor == pkFornecedorValue).ToList();

                var auxOperacao = pkOperacao.Items[pkOperacao.SelectedIndex].ToString();
                // Grouping by description and then taking the first group's first row amounts to
                // the first operation with that description.
                var operacao = App.Database.Get<SPP_OPERACOES>().Where(a => a.DCR_OPERACAO == auxOperacao).GroupBy(a => a.DCR_OPERACAO).Select(a => a.First()).FirstOrDefault();
                var cdOperacao = 0;
                if (operacao != null)
                {
                    cdOperacao = operacao.CD_OPERACAO;
                }

                // Land-use codes come from programmed operations that match the process, the
                // operation code and one of the supplier's service orders.
                var listCdUsoSolo = App.Database.Get<PLA_OPERACAO_PROGRAMADA>().Where(a => a.CD_PROCESSO == cdProcesso && a.CD_OPERACAO == cdOperacao && listOS.Any(b => b.CD_ORDEM_SERVICO == a.CD_ORDEM_SERVICO)).Select(a => a.CD_USO_SOLO).ToList();

                var plantios = App.Database.Get<SPP_PLANTIOS>().Where(x => listCdUsoSolo.Contains(x.CD_USO_SOLO)).Select(s => s.LINHATALHAO).ToList();

                // Plantings are kept by stand line, so every planting on a line that has a
                // matching land-use code passes, including plantings with other land uses.
                query = query.Where(a => plantios.Contains(a.LINHATALHAO));
            }

            // Only plantings with `EST_REG` "A" are returned in both branches.
            return query.Where(a => a.EST_REG == "A").ToList();
        }

        /// <summary>
        /// Adds the distinct regions of `CFG_REGIAO_PROJETO` that occur in the rebuilt
        /// `listPlantios`, but only once a supplier and an operation are both selected.
        /// </summary>
        void PreencheRegiao()
        {
            if (pkFornecedor.SelectedIndex >= 0 && pkOperacao.SelectedIndex >= 0)
            {
                listPlantios = GetListPlantios();
                var listRegiao = App.Database.Get<CFG_REGIAO_PROJETO>().Where(a => listPlantios.Any(b => b.ID_REGIAO == a.ID_REGIAO)).GroupBy(a => a.ID_REGIAO).Select(a => a.First()).ToList();

                foreach (var x in listRegiao)
                {
                    pkRegiao.Items.Add(x.ID_REGIAO);
                }
            }
        }

        /// <summary>
        /// Adds each distinct management-unit abbreviation of the given service orders. For
        /// example, orders with units A, A and B give A and B, and the picker is shown.
        /// </summary>
        void PreencheUnidadeGestao(List<SPP_ORDEM_SERVICO_QUALI> listOS)
        {
            if (listOS == null)
            {
                return;
            }

            foreach (var x in listOS)
            {
                if (!pkUnidGestao.Items.Contains(x.cdAbrev_UnidadeGestao))
                {
                    pkUnidGestao.Items.Add(x.cdAbrev_UnidadeGestao);
                }
            }

            // With exactly one unit, it is selected automatically and both picker and label stay
            // hidden. With none or several, they are shown.
            if (pkUnidGestao.Items.Count == 1)
            {
                pkUnidGestao.SelectedIndex = 0;
                pkUnidGestao.IsVisible = false;
                lblUg.IsVisible = false;
            }
            else
            {
                pkUnidGestao.IsVisible = true;
                lblUg.IsVisible = true;
            }
        }

        /// <summary>
        /// True only when a `SIS_CONSTANTE` row named `PROCESSO_TRANSPORTE` exists and its
        /// `CD_REGISTRO_EGF` equals the given process code; a missing row gives false.
        /// </summary>
        bool ValidaProcessoTransporte(int CdProcesso)
        {
            var ret = false;
            var flagProcessoTransporte = App.Database.Get<SIS_CONSTANTE>().Where(a => a.DCR_CONSTANTE == "PROCESSO_TRANSPORTE").FirstOrDefault();

            if (flagProcessoTransporte != null)
            {
                if (flagProcessoTransporte.CD_REGISTRO_EGF == CdProcesso)
                {
                    ret = true;
                }
            }

            return ret;
        }
    }
}
