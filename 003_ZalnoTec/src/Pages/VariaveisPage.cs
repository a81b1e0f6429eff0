/*
 * Walks an operator through an ordered list of measurement items (lItens) for one plot, one item
 * at a time, stores each answer as an SPP_RESULTADOS2 row and mirrors it into the shared results
 * list that ResultadosPage shows. The current item is the index vPOSICAO. refreshPosicao caches
 * the first index of each level, and fcResponderProximo moves the index forward, wrapping back to
 * the section, shaft, tree or row block and bumping the counters kept in App.Respondendo.
 * salvarResposta checks the entry against validation limits, earlier results and cubing heights
 * before writing. Arrow buttons, hardware D-pad keys, entry Completed events and toolbar items all
 * lead into these two methods. Static fields (lItens, DOMINANTES, ARRARVORESDOMINANTES, btnAltura,
 * Current) and App.Respondendo carry state between this page, ResultadosPage and the modals it
 * opens.
 */
using ZalnoTec.Class;
using ZalnoTec.Model;
using ZalnoTec.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System;
using System.Collections.Generic;
using System.Linq;
using ZalnoTec.BO;
using System.Globalization;
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using System.Threading.Tasks;
using ZalnoTec.Dependencias;

namespace ZalnoTec.Pages
{
    /// <summary>
    /// The page is bound either to an SPP_MEDICOES, which starts a plot at its first item, or to an
    /// SPP_RESULTADOS2, which resumes at the tree and section of that stored result.
    /// OnBindingContextChanged handles both cases.
    /// </summary>
    public class VariaveisPage : PagePadrao
    {
        private ZalnoTec.BO.VariaveisPageBO variaveisPageBO;
        private ResultadosPageBO resultadosPageBO;
        /// <summary>
        /// Measurement whose CD_PLANTIO, CD_MEDICAO and CD_OBJETIVO_MEDICAO scope the result
        /// lookups in salvarResposta and fcResponderProximo. It is only set in
        /// OnBindingContextChanged, so those methods need a binding context before they run.
        /// </summary>
        private SPP_MEDICOES objetivo;
        private DateTime inicial;
        private ResultadosPage gridsPage;
        private Label lbFila, lbArvore, lbFuste, lbSecao, lbUnidade, lbDescricaoVar,
            lbTalhao, lbParcela, lbUltimoValor, lbArvorePrincipal;
        /// <summary>
        /// Static so that the static reloadListaMedicoes can change its icon. Each constructed page
        /// assigns a new instance, so the icon it changes belongs to the page built most recently.
        /// </summary>
        private static ToolbarItem btnAltura;
        private Button btnCima, btnBaixo, btnDireita, btnEsquerda, btVarProx, btVarAnt, btnConfigurarArea;
        private StackLayout stFilaArvoreFuste, stFila, stArvore, stFuste, stSecao;
        private StackLayout conteudo, conteudoBotoesLayout, conteudoGeral;
        private Grid conteudoBotoes, gBotoes;
        public ToolbarItem btnFoto, btnInformacao, btnCalculoArea, btnVisualizar, desabilitar;

        /// <summary>
        /// Static and shared by every instance. vPOSICAO and the cached vPosicao* fields are
        /// indexes into it. reloadListaMedicoes, OnBindingContextChanged and
        /// RecarregaListaItensAltura each replace the whole list.
        /// </summary>
        private static List<SPP_OBJETIVOS_MEDICAO> lItens;
        /// <summary>
        /// Start of the current timing window. OnBackButtonPressed and ClickaFinalizar add the
        /// seconds elapsed since this moment to QTD_TEMPO_COLETA. OnBackButtonPressed then restarts
        /// the window.
        /// </summary>
        private DateTime tempoInicial;
        private DateTime final;
        /// <summary>
        /// CD_MEDICAO_PARCELA of the plot being answered. RemoveBotoes uses it to load the plot
        /// row, and OnAppearing refreshes it.
        /// </summary>
        private int salvaId;
        /// <summary>
        /// Tree number of the last saved answer. When a save happens on a different tree,
        /// lbUltimoValor is cleared and pulaLinha restarts.
        /// </summary>
        private int arvoreAnterior = 1;
        private int ID_ITEM_MEDICAO_CUB_ALT_TOTAL;
        private int ID_ITEM_MEDICAO_CUB_SEC_ALT;

        private int pulaLinha;
        private string descricaoTexto = AppResources.descricao;
        /// <summary>
        /// Snapshot of App.Respondendo.PARCELA. ClickaFinalizar and OnBackButtonPressed read and
        /// update its finalized and action flags, and OnAppearing takes a fresh snapshot.
        /// </summary>
        private SPP_MEDICOES_PARCELAS status;
        /// <summary>
        /// Cubing heights for the current tree. MAX is the total height answered for the tree, and
        /// ATUAL is the highest section height accepted so far. Both go back to 0 when the
        /// non-dominant walk moves to another tree.
        /// </summary>
        private double ALTURA_CUB_MAX = 0, ALTURA_CUB_ATUAL = 0;
        public ToolbarItem btnRedeNeural, btnFinalizar, btnValidar, btnDescricao, btnMockarData;
        private string textoGrid = AppResources.viewAll;
        /// <summary>
        /// Entry for collector ids of group items. It is paired with pkListaValores, and the two
        /// keep each other in step through their change handlers.
        /// </summary>
        private DratevikEntry eRespostaLista = new DratevikEntry { WidthRequest = 60, Keyboard = Keyboard.Numeric, FontSize = 30 };
        private Picker pkListaValores = new Picker { Title = "", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
        /// <summary>
        /// Entry for free values of variable items. VLR_PADRAO, stored answers and suggested
        /// section heights are written into it.
        /// </summary>
        private DratevikEntry eRespostaVariavelTexto = new DratevikEntry { Keyboard = Keyboard.Numeric, FontSize = 30 };
        /// <summary>
        /// Loaded once, when the field is initialised. salvarResposta uses it to turn a collector
        /// id within a group (CD_CHAVE) into CD_GRUPO_ATRIBUTO and FLAG_FUSTE.
        /// </summary>
        private List<SPP_GRUPOS_ATRIBUTOS> lsAtributos = App.Database.Get<SPP_GRUPOS_ATRIBUTOS>().ToList();
        private int ocorrencia;
        private int heightLabel;
        /// <summary>
        /// The first item flagged as the cubing total height (ITEM_ALTURA_TOTAL) and the first
        /// flagged as section height (ITEM_ALTURA_PARCIAL), set in OnBindingContextChanged.
        /// fcResponderProximo uses them to read the stored heights of the current tree back into
        /// ALTURA_CUB_MAX and ALTURA_CUB_ATUAL.
        /// </summary>
        private SPP_OBJETIVOS_MEDICAO ITEM_ALTURA_TOTAL = null;
        private SPP_OBJETIVOS_MEDICAO ITEM_ALTURA_PARCIAL = null;
        /// <summary>
        /// True only while BtVarProx_Clicked awaits salvarResposta. For button items it makes
        /// salvarResposta take the collector id from the entry and return before writing anything.
        /// </summary>
        private bool flagNext = false;
        /// <summary>
        /// True only during the fcResponderProximo call made by BtVarAnt_Clicked. It makes skipped
        /// items and cubing sections move backwards.
        /// </summary>
        private bool flagPrevious;
        /// <summary>
        /// Set by fcResponderProximo once the last item of the list is shown. Together with a
        /// stand-level block, it turns the wrap at the end of the list into the offer to finalize.
        /// </summary>
        private bool fimMedicao = false;
        private SPP_ITENS_MED_INTENSIDADE intensidade;
        /// <summary>
        /// Divisor for AREA_PARCELA in the dominant-trees toolbar label. It is 100 when no
        /// intensity row exists. Example: area 400 with factor 100 gives the label suffix "(4)".
        /// </summary>
        private decimal ValorFator;
        public static VariaveisPage Current { get; set; }
        /// <summary>
        /// Guard pair that stops the picker and entry handlers from echoing each other. Whichever
        /// side makes a programmatic change raises its flag, and the other handler, when it fires,
        /// lowers the flag instead of writing back.
        /// </summary>
        private bool alterPicker = false;
        private bool alterText = false;
        /// <summary>
        /// True when the last save was at the last index of lItens. BtnCalculoArea_Clicked only
        /// opens the plot-area modal in that case, unless the plot size type is C or A.
        /// </summary>
        private bool isUltimoInput = false;
        /// <summary>
        /// Mirrors App.Respondendo.botoesDesabilitados and is toggled by the desabilitar toolbar
        /// item. It decides whether navigation buttons become visible again and whether new list
        /// groups go to the top or the bottom of ResultadosPage.retGrupo.
        /// </summary>
        private bool botoesDesabilitados = false;
        private StackLayout layoutTexto, layoutLista;

        private SPP_OBJETIVOS_MEDICAO item;
        /// <summary>
        /// Index of the current item in lItens. Null means nothing has been shown yet, so the next
        /// fcResponderProximo starts at 0. refreshPosicao leaves -1, so its increment also gives 0.
        /// </summary>
        private int? vPOSICAO;
        /// <summary>
        /// First index in lItens of each level, filled by refreshPosicao: NIVEL 3 talhao, 2
        /// parcela, 4 fuste, 1 arvore, and 0 secao (only when cubing). Null means the list has no
        /// item of that level. fcResponderProximo jumps back to these indexes when it wraps.
        /// </summary>
        private int? vPosicaoTalhao;
        private int? vPosicaoFila;
        private int? vPosicaoParcela;
        private int? vPosicaoArvore;
        private int? vPosicaoFuste;
        private int? vPosicaoSecao;
        /// <summary>
        /// Index saved by BtVarAnt_Clicked before it steps back, and restored when the step would
        /// go below the first item.
        /// </summary>
        private int? vPosicaoBack;
        /// <summary>
        /// Counters increased in fcResponderProximo each time the walk wraps to the next row, tree,
        /// shaft or section.
        /// </summary>
        private int vObjFila;
        private int vObjArvore;
        private int vObjFuste;
        private int vObjSecao;
        /// <summary>
        /// Set when a group answer picks an attribute whose FLAG_FUSTE is S. At the end of the list
        /// the walk then goes to the next shaft of the same tree instead of the next tree. It is
        /// cleared after every wrap.
        /// </summary>
        private bool BIFURCADA;
        /// <summary>
        /// When DOMINANTES is set, the left and right moves follow ARRARVORESDOMINANTES, a list of
        /// (Fila, Arvore, Fuste) triples walked in a cycle, instead of counting trees.
        /// </summary>
        public static bool DOMINANTES;
        public static Tuple<int, int, int>[] ARRARVORESDOMINANTES;
        private bool qualidade;
        private int _NIVELATUAL;
        /// <summary>
        /// Recomputed for each shown item by fcResponderProximo and read by salvarResposta to
        /// reject empty answers.
        /// </summary>
        private bool _PERGUNTAOBRIGATORIA;


        /// <summary>
        /// Static entry point that switches dominant-tree mode and, for non-cubing measurements,
        /// reloads the item list with or without height items. OnAppearing calls it with the
        /// defaults, which turns dominant mode off and loads the with-height list.
        /// </summary>
        public static void reloadListaMedicoes(bool dominante = false, Tuple<int, int, int>[] listaDominantes = null, bool manterAlturas = true)
        {
            // Cleared first, so any call without a dominant list leaves the dominant walk empty.
            ARRARVORESDOMINANTES = null;
            try
            {
                DOMINANTES = dominante;
                if (dominante && listaDominantes != null)
                {
                    ARRARVORESDOMINANTES = listaDominantes;
                    // The first triple of the dominant list becomes the current row, tree and
                    // shaft, so the walk starts on it.
                    App.Respondendo.Fila = ARRARVORESDOMINANTES.FirstOrDefault().Item1;
                    App.Respondendo.Arvore = ARRARVORESDOMINANTES.FirstOrDefault().Item2;
                    App.Respondendo.Fuste = ARRARVORESDOMINANTES.FirstOrDefault().Item3;
                }
                // Cubing measurements keep the list they already have. Only other measurements
                // switch between the with-height and without-height lists.
                if (App.Respondendo.MEDICAO.FLAG_CUBAGEM != "S")
                {
                    // TIPO_ALTURA drives both the toolbar icon below and the query chosen here and
                    // in RecarregaListaItensAltura.
                    App.Respondendo.TIPO_ALTURA = manterAlturas;
                    ((MenuItem)btnAltura).Icon = manterAlturas ? "btnalturaon.png" : "btnaltura.png";
                    var pageBO = new VariaveisPageBO();
                    if (App.Respondendo.TIPO_ALTURA)
                    {
                        lItens = pageBO.getSppObjetivosMedicaoComAltura(App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO).OrderByDescending(a => a.CD_NIVEL).OrderBy(a => a.NUM_ITEM_MEDICAO_SEQ).ToList();
                    }
                    else
                    {
                        lItens = pageBO.getSppObjetivosMedicaoSemAltura(App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO).OrderByDescending(a => a.CD_NIVEL).OrderBy(a => a.NUM_ITEM_MEDICAO_SEQ).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures only go to the console, so the previous list stays in place.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Runs when the page gets its data. Both branches rebuild lItens from the full item list,
        /// position the walk and show an item. The flag filters below then narrow the list and pick
        /// the cubing height items. A null BindingContext makes GetType throw, and the outer catch
        /// shows the message.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
                // The BO is created again if this runs before the constructor has set it.
                if (variaveisPageBO.isEmptyOrNull())
                {
                    variaveisPageBO = new VariaveisPageBO();
                }

                // Starting a plot: the title comes from the plot line, and refreshPosicao(true)
                // caches the level indexes and then shows index 0.
                if (BindingContext.GetType() == typeof(SPP_MEDICOES))
                {
                    lItens = variaveisPageBO.getListSppObjetivoMedicao(App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO).OrderByDescending(a => a.CD_NIVEL).OrderBy(a => a.NUM_ITEM_MEDICAO_SEQ).ToList();
                    objetivo = (SPP_MEDICOES)BindingContext;
                    Title = objetivo != null ? App.Respondendo.PARCELA.LINHA1 : "";
                    refreshPosicao(true);
                }
                else if (BindingContext.GetType() == typeof(SPP_RESULTADOS2))
                {
                    // Resuming at a stored result: the last-values label and its counter start
                    // empty.
                    lbUltimoValor.Text = "";
                    pulaLinha = 0;
                    lItens = variaveisPageBO.getListSppObjetivoMedicao(App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO).OrderByDescending(a => a.CD_NIVEL).OrderBy(a => a.NUM_ITEM_MEDICAO_SEQ).ToList();
                    SPP_RESULTADOS2 resultadoSelecionado = (SPP_RESULTADOS2)BindingContext;
                    objetivo = variaveisPageBO.getSppMedicoes(resultadoSelecionado.CD_MEDICAO);
                    Title = objetivo != null ? objetivo.DCR_PROGRAM_MEDICAO : "";
                    // NUM_SECAO.Value throws when the row has no section. The catch then repeats
                    // the other three assignments, and Secao keeps the value it already had.
                    try
                    {
                        App.Respondendo.Arvore = resultadoSelecionado.NUM_ARVORE.Value;
                        App.Respondendo.Fuste = resultadoSelecionado.NUM_FUSTE.Value;
                        App.Respondendo.Fila = resultadoSelecionado.NUM_FILA.Value;
                        App.Respondendo.Secao = resultadoSelecionado.NUM_SECAO.Value;
                    }
                    catch
                    {
                        App.Respondendo.Arvore = resultadoSelecionado.NUM_ARVORE.Value;
                        App.Respondendo.Fuste = resultadoSelecionado.NUM_FUSTE.Value;
                        App.Respondendo.Fila = resultadoSelecionado.NUM_FILA.Value;
                    }
                    // refreshPosicao(true) already shows the first item. The lines below then move
                    // the index so that the call at the end of this branch lands on the block of
                    // the resumed tree.
                    refreshPosicao(true);
                    if (App.Respondendo.MEDICAO.FLAG_CUBAGEM == "S")
                    {
                        // The index is one less than the target because fcResponderProximo adds
                        // one before showing. Example: vPosicaoArvore 3 gives 2, and item 3 is
                        // shown. When the chosen cached index is null, the subtraction gives null
                        // and the walk restarts at 0.
                        vPOSICAO = App.Respondendo.Secao != 1 ? vPosicaoSecao - 1 : vPosicaoArvore - 1;
                    }
                    else
                    {
                        vPOSICAO = vPosicaoArvore - 1;
                    }
                    fcResponderProximo(null, true, false);
                }

                // A measurement with FLAG_CUBAGEM "N" drops height items here. Later calls to
                // reloadListaMedicoes or RecarregaListaItensAltura replace the list again.
                if (App.Respondendo.MEDICAO.FLAG_CUBAGEM == "N")
                {
                    lItens = lItens.Where(a => a.FLAG_ALTURA == "N").ToList();
                }

                if (lItens.Any(a => a.FLAG_CUB_ALT_TOTAL == "S"))
                {
                    ITEM_ALTURA_TOTAL = lItens.Where(a => a.FLAG_CUB_ALT_TOTAL == "S").First();
                }

                if (lItens.Any(a => a.FLAG_CUB_SEC_ALT == "S"))
                {
                    ITEM_ALTURA_PARCIAL = lItens.Where(a => a.FLAG_CUB_SEC_ALT == "S").First();
                }

                // The header labels take their text from App.Respondendo whichever branch ran.
                lbParcela.Text = App.Respondendo.PARCELA.LINHA1;
                lbTalhao.Text = App.Respondendo.MEDICAO.LINHATALHAO;
            }
            catch (Exception ex)
            {
                DisplayAlert(AppResources.erro, ex.Message, AppResources.ok);
            }
        }

        /// <summary>
        /// nivelImagem is only passed on to the photo gallery modal. The order matters: the
        /// controls are created by criaLayout before the toolbar items and layouts that use them.
        /// </summary>
        public VariaveisPage(bool nivelImagem = false)
        {
            variaveisPageBO = new VariaveisPageBO();
            resultadosPageBO = new ResultadosPageBO();
            inicial = DateTime.Now;
            // Snapshots of the plot. OnAppearing refreshes both each time the page appears.
            salvaId = App.Respondendo.PARCELA.CD_MEDICAO_PARCELA;
            status = App.Respondendo.PARCELA;
            tempoInicial = inicial;
            Title = "";
            pkListaValores.SelectedIndexChanged += PkListaValores_SelectedIndexChanged;
            BackgroundColor = Color.White;

            // The shared counters are reset on App.Respondendo itself, so building the page also
            // moves any other reader of these values back to position 1.
            App.Respondendo.Arvore = 1;
            App.Respondendo.Fuste = 1;
            App.Respondendo.Fila = 1;
            App.Respondendo.Secao = 1;
            heightLabel = 40;

            // Must run before anything below, since the toolbar handlers, grids and stack layouts
            // use the buttons, labels and layouts it creates.
            criaLayout();

            eRespostaLista.TextChanged += ERespostaLista_TextChanged;

            // Pressing Enter in either entry saves the current index and, if the save passes its
            // checks, moves on, just like the Next button but without flagNext.
            eRespostaVariavelTexto.Completed += async (sender, e) =>
            {
                if (await salvarResposta(vPOSICAO.Value, null))
                {
                    fcResponderProximo();
                }
            };

            eRespostaLista.Completed += async (sender, e) =>
            {
                if (await salvarResposta(vPOSICAO.Value,null))
                {
                    fcResponderProximo();
                };
            };

            // Starts from an empty toolbar, so only the items added below (and those RemoveBotoes
            // leaves) appear.
            base.ToolbarItems.Clear();



            // Opens the tree results modal, recording this page in App.pageModal first.
            ToolbarItem relatorio = new ToolbarItem(AppResources.resultados, "btnrelatorio.png", async () =>
            {
                App.pageModal = this;
                await Navigation.PushModalAsync(new ArvoresInformacaoModal());
            },
                                ToolbarItemOrder.Default, 0);

            base.ToolbarItems.Add(relatorio);
            SPP_MEDICOES_PARCELAS par = App.Respondendo.PARCELA;
            // The label shows the area at construction time. configBtnCalcMedicao rewrites it, and
            // the work is done by BtnCalculoArea_Clicked, not by the empty command.
            btnCalculoArea = new ToolbarItem(AppResources.calculateArea + "(" + par.AREA_PARCELA.ToString() + ")", null, () =>
            {


            },
                               ToolbarItemOrder.Secondary, 0);

            base.ToolbarItems.Add(btnCalculoArea);

            btnCalculoArea.Clicked += BtnCalculoArea_Clicked;

            btnValidar = new ToolbarItem(AppResources.validate, null, () =>
            {
                // Validation marks the dominant trees, then applies the neural network first when
                // it is allowed and not yet applied, and finally runs the grid validation.
                gridsPage.dominantesDestacar();
                // RedeNeural switches this label between neuralNetwork and viewAll, so still
                // reading neuralNetwork means the network has not been applied yet.
                if (App.Respondendo.permiteRedesNeurais && btnRedeNeural.Text.Equals(AppResources.neuralNetwork))
                {
                    RedeNeural();
                }
                gridsPage.BtnValidar_Clicked(null, null);
            },
                                ToolbarItemOrder.Secondary, 0);

            base.ToolbarItems.Add(btnValidar);



            // Created but not added here. configBtnObservacao and salvarResposta add it once the
            // plot has saved results.
            btnDescricao = new ToolbarItem(AppResources.note, null, async () =>
            {
                await Navigation.PushModalAsync(new EditorTextoModal());
            },
                                ToolbarItemOrder.Secondary, 0);

            // Finalizing follows the same order as validation: the network is applied first when
            // pending, then the grid finalizes with this page as argument.
            btnFinalizar = new ToolbarItem(AppResources.finalize, null, () =>
            {
                if (App.Respondendo.permiteRedesNeurais && btnRedeNeural.Text.Equals(AppResources.neuralNetwork))
                {
                    RedeNeural();
                }
                gridsPage.BtnFinalizar_Clicked(null, null, this);
            },
                               ToolbarItemOrder.Secondary, 0);

            base.ToolbarItems.Add(btnFinalizar);

            // Toggles all navigation buttons. The left arrow's visibility tells which way to
            // switch, and when they are shown again, up and down stay hidden for cubing
            // measurements.
            desabilitar = new ToolbarItem(AppResources.disableEnableControls, null, () =>
            {
                if (!btnEsquerda.IsVisible)
                {

                    if (App.Respondendo.MEDICAO.FLAG_CUBAGEM == "S")
                    {
                        btnCima.IsVisible = false;
                        btnBaixo.IsVisible = false;
                    }
                    else
                    {
                        btnCima.IsVisible = true;
                        btnBaixo.IsVisible = true;
                    }

                    btnDireita.IsVisible = true;
                    btnEsquerda.IsVisible = true;
                    btVarProx.IsVisible = true;
                    btVarAnt.IsVisible = true;
                    botoesDesabilitados = false;
                    App.Respondendo.botoesDesabilitados = false;
                }
                else
                {
                    btnCima.IsVisible = false;
                    btnBaixo.IsVisible = false;
                    btnDireita.IsVisible = false;
                    btnEsquerda.IsVisible = false;
                    btVarProx.IsVisible = false;
                    btVarAnt.IsVisible = false;
                    botoesDesabilitados = true;
                    App.Respondendo.botoesDesabilitados = true;
                }

            },
                                ToolbarItemOrder.Secondary, 0);

            base.ToolbarItems.Add(desabilitar);

            btnRedeNeural = new ToolbarItem(AppResources.neuralNetwork, null, () =>
            {

                try
                {
                    RedeNeural();
                }
                catch (Exception ex)
                {
                    DisplayAlert(AppResources.alert, ex.Message, AppResources.ok);
                }
            },
                                ToolbarItemOrder.Secondary, 0);

            base.ToolbarItems.Add(btnRedeNeural);

            // A local that shadows the field of the same name. Only its VLR_FATOR is used, to set
            // ValorFator.
            SPP_ITENS_MED_INTENSIDADE intensidade = variaveisPageBO.getSppItensMedIntensidadeAltura(App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO);

            if (intensidade.isEmptyOrNull())
            {
                ValorFator = 100;
            }
            else
            {
                ValorFator = intensidade.VLR_FATOR;
            }

            // Convert.ToInt16 on a decimal rounds to the nearest integer, with halves going to the
            // even neighbour. Example: area 250 with factor 100 gives 2.5, shown as "(2)". A
            // quotient beyond the Int16 range throws OverflowException.
            btnVisualizar = new ToolbarItem(AppResources.viewDominant + "(" + System.Convert.ToInt16(status.AREA_PARCELA / ValorFator).ToString() + ")", null, () =>
            {
            },
                              ToolbarItemOrder.Secondary, 0);

            btnVisualizar.Clicked += BtnVisualizar_Clicked;
            base.ToolbarItems.Add(btnVisualizar);

            // Runs after btnRedeNeural, btnVisualizar, btnCalculoArea, btnFinalizar and btnValidar
            // exist and are added, because it removes them from the toolbar according to the
            // measurement and plot flags.
            RemoveBotoes();

            // Replaces the static button, so reloadListaMedicoes updates this page's icon from
            // here on.
            btnAltura = new ToolbarItem(AppResources.altura, "btnaltura.png", () =>
            {
            },
                              ToolbarItemOrder.Default, 0);
            btnAltura.Clicked += BtnAltura_Clicked;

            base.ToolbarItems.Add(btnAltura);

            btnInformacao = new ToolbarItem("Norbebex", "btnInformation.png", async () =>
            {
                App.pageModal = this;
                await Navigation.PushModalAsync(new PlantioInformacaoModal());
            },
                               ToolbarItemOrder.Default, 0);

            base.ToolbarItems.Add(btnInformacao);


            // Counted once here. OnAppearing recounts, so returning from the gallery updates the
            // icon.
            int quantidadePhoto = QuantidadeParcela();
            btnFoto = new ToolbarItem("Norbebex", "btnTakePhoto.png", async () =>
            {
                App.pageModal = this;
                if (!nivelImagem)
                {
                    // The gallery key concatenates the measurement and plot codes and removes
                    // dots. It is the same expression that QuantidadeParcela uses as the prefix of
                    // its file pattern.
                    await Navigation.PushModalAsync(new GaleriaModalFoto((App.Respondendo.MEDICAO.ID_PROJETO + App.Respondendo.MEDICAO.CD_TALHAO + App.Respondendo.PARCELA.NRO_PARCELA + App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO.ToString()).Replace(".", "")));
                }
                else
                {
                    await Navigation.PushModalAsync(new GaleriaModalFoto((App.Respondendo.MEDICAO.ID_PROJETO + App.Respondendo.MEDICAO.CD_TALHAO + App.Respondendo.PARCELA.NRO_PARCELA + App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO.ToString()).Replace(".", ""), true));
                }
            },
                               ToolbarItemOrder.Default, 0);

            // With no matching photo the toolbar shows the exclamation icon.
            btnFoto.Icon = quantidadePhoto == 0 ? "btnTakePhotoExclamtion.png" : "btnTakePhoto.png";
            base.ToolbarItems.Add(btnFoto);

            eRespostaVariavelTexto.Placeholder = AppResources.enterValue;
            eRespostaVariavelTexto.HorizontalOptions = LayoutOptions.FillAndExpand;

            // One auto-height row holding Previous and Next side by side.
            gBotoes = new Grid();
            gBotoes.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            gBotoes.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gBotoes.Children.Add(btVarAnt, 0, 0);
            gBotoes.Children.Add(btVarProx, 1, 0);


            // The arrows in order: left, down, up, right.
            Grid gCima = new Grid();
            gCima.Children.Add(btnEsquerda, 0, 0);
            gCima.Children.Add(btnBaixo, 1, 0);
            gCima.Children.Add(btnCima, 2, 0);
            gCima.Children.Add(btnDireita, 3, 0);

            stFila = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { new Label { FontSize = 24, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.Transparent, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, Text = AppResources.row }, lbFila } };

            lbArvorePrincipal = new Label { FontSize = 24, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.Transparent, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, Text = AppResources.tree };

            stArvore = new StackLayout { Orientation = StackOrientation.Vertical, Children = { lbArvorePrincipal, lbArvore }, HorizontalOptions = LayoutOptions.FillAndExpand };

            stFuste = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = {
                                new Label {
                                    FontSize = 24,
                                    FontAttributes = FontAttributes.Bold,
                                    BackgroundColor=Color.Transparent,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    TextColor = Color.Black,
                                    HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions=LayoutOptions.Start, Text=AppResources.shaft },
                                lbFuste
                            },
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            stSecao = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = {
                                new Label {
                                    FontSize = 24,
                                    FontAttributes = FontAttributes.Bold,
                                    BackgroundColor=Color.Transparent,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    TextColor = Color.Black,
                                    HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions=LayoutOptions.Start, Text=AppResources.section
                                }
                                ,lbSecao }
                ,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };



            // Hidden until fcResponderProximo shows a section-level item (NIVEL 0).
            stSecao.IsVisible = false;

            stFilaArvoreFuste = new StackLayout
            {
                //*******Layout para os parametros livres
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =
                {
                    stFila,
                    stArvore,
                    stFuste,
                    stSecao
                }
            };

            conteudoBotoes = new Grid
            {
                Padding = 2
            };

            conteudoBotoesLayout = new StackLayout
            {
                Padding = 2,
            };

            conteudoBotoes.RowSpacing = 2;

            conteudo = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = 2,
                Spacing = 0,
                Children =
                {
                    lbTalhao, lbParcela,stFilaArvoreFuste,

                    new StackLayout
                    {
                        Orientation=StackOrientation.Vertical,
                        HorizontalOptions=LayoutOptions.FillAndExpand,
                        Padding = 5,
                        Children=
                        {
                            new StackLayout
                            {Orientation=StackOrientation.Horizontal,
                                VerticalOptions=LayoutOptions.FillAndExpand,
                                Spacing=0,
                                Children=
                                {
                                    lbDescricaoVar
                                }},
                            layoutTexto,
                            layoutLista,
                            new BoxView {HeightRequest=2},
                            gBotoes
                        }
                    }
                }
            };

            StackLayout st = new StackLayout
            {
                IsClippedToBounds = true,
                MinimumHeightRequest = 100,
                Padding = 2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Children =
                {
                    gCima
                }
            };

            ScrollView sc = new ScrollView
            {
                IsClippedToBounds = true,
                VerticalOptions = LayoutOptions.End,
                MinimumHeightRequest = 200,
                Content = conteudoBotoesLayout
            };
            ScrollView sc2 = new ScrollView
            {
                IsClippedToBounds = true,
                VerticalOptions = LayoutOptions.Center,
                Content = lbUltimoValor
            };

            // The ResultadosPage instance handles validate, finalize, neural and dominant actions.
            // Listar(true) fills the static listaItens, which is placed into this page's layout
            // below.
            gridsPage = new ResultadosPage();
            ResultadosPage.Listar(true);

            conteudoGeral = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {conteudo,sc, ResultadosPage.listaItens, st}
            };
            vPOSICAO = 0;
            // Leaves no current item, so the first fcResponderProximo starts at index 0.
            vPOSICAO = null;
            setConteudo(Title, conteudoGeral);
            // The search box of the base page is not used here. The header labels stay hidden
            // until fcResponderProximo shows them according to the item level.
            eBusca.IsVisible = false;
            lbTalhao.IsVisible = false;
            lbParcela.IsVisible = false;
            stFilaArvoreFuste.IsVisible = false;
        }

        /// <summary>
        /// Adds the fake-data item only for one fixed demo login, and only once, since Contains is
        /// checked first.
        /// </summary>
        private void createBtnFakeData()
        {
            try
            {
                if (App.usuarioLogado.dcrLogin == "usuario_demo" && !ToolbarItems.Contains(btnMockarData))
                {
                    btnMockarData = new ToolbarItem("Gerar Dados Fakes", null, () =>
                    {
                        createFakeData();
                    },
                                                 ToolbarItemOrder.Secondary, 0);
                    base.ToolbarItems.Add(btnMockarData);
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

        }

        /// <summary>
        /// In cubing, the height chart modal opens after the entry loses focus. Otherwise,
        /// TIPO_ALTURA and its icon toggle, except while the current item is itself a height item.
        /// The list is not reloaded here; the next salvarResposta does it through
        /// RecarregaListaItensAltura.
        /// </summary>
        private void BtnAltura_Clicked(object sender, EventArgs e)
        {
            if (App.Respondendo.MEDICAO.FLAG_CUBAGEM == "S")
            {
                eRespostaVariavelTexto.Unfocus();
                App.pageModal = this;
                Navigation.PushModalAsync(new GraficoAlturaModal());
            }
            else
            {
                // vPOSICAO.Value throws when no item has been shown yet.
                if (lItens.ToArray()[vPOSICAO.Value].FLAG_ALTURA != "S")
                {
                    App.Respondendo.TIPO_ALTURA = !App.Respondendo.TIPO_ALTURA;
                    ((MenuItem)btnAltura).Icon = App.Respondendo.TIPO_ALTURA ? "btnalturaon.png" : "btnaltura.png";
                }
            }
        }

        /// <summary>
        /// Chooses the with-height or without-height query from App.Respondendo.TIPO_ALTURA.
        /// </summary>
        private void RecarregaListaItensAltura(bool tipoAltura)
        {
            var pageBO = new VariaveisPageBO();
            if (App.Respondendo.TIPO_ALTURA)
            {
                // This ordering is the same as the one in reloadListaMedicoes and
                // OnBindingContextChanged. Because the sort is stable, the list ends up ordered by
                // NUM_ITEM_MEDICAO_SEQ, with CD_NIVEL descending ordering items only inside equal
                // sequence numbers. Positions cached by refreshPosicao index into whichever ordering was in
                // place when they were computed.
                lItens = pageBO.getSppObjetivosMedicaoComAltura(App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO).OrderByDescending(a => a.CD_NIVEL).OrderBy(a => a.NUM_ITEM_MEDICAO_SEQ).ToList();
            }
            else
            {
                lItens = pageBO.getSppObjetivosMedicaoSemAltura(App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO).OrderByDescending(a => a.CD_NIVEL).OrderBy(a => a.NUM_ITEM_MEDICAO_SEQ).ToList();
            }
        }
        /// <summary>
        /// Maps Android key codes by their enum names to the same handlers as the arrow buttons.
        /// Other keys are ignored. The calls do not check botoesDesabilitados, so the keys still
        /// move while the buttons are hidden.
        /// </summary>
        public void botaoFisico(Android.Views.Keycode keycode)
        {
            var botao = keycode.ToString();
            switch (botao)
            {
                case "DpadUp":
                    BtnCima_Clicked(null, null);
                    break;
                case "DpadLeft":
                    BtnEsquerda_Clicked(null, null);
                    break;
                case "DpadDown":
                    BtnBaixo_Clicked(null, null);
                    break;
                case "DpadRight":
                    BtnDireita_Clicked(null, null);
                    break;
            }
        }


        /// <summary>
        /// Trims the toolbar to what the app mode, the intensity rows and the plot allow. Quality
        /// mode drops neural, dominant and area. Otherwise intensity type N enables the neural
        /// network and hides dominant, and type H does the opposite. With several rows the last N
        /// or H row decides, since the loop keeps going.
        /// </summary>
        private void RemoveBotoes()
        {


            if (Constantes.MODOAPP == Constantes.MODO_QUALIDADE)
            {
                ToolbarItems.Remove(btnRedeNeural);
                ToolbarItems.Remove(btnVisualizar);
                ToolbarItems.Remove(btnCalculoArea);
            }
            else
            {
                Boolean flagResultadosEndo = false;
                List<SPP_ITENS_MED_INTENSIDADE> listIntensidade = variaveisPageBO.getListSppItensMedIntensidade(App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO);

                if (!listIntensidade.isEmptyOrNull())
                {
                    foreach (var item in listIntensidade)
                    {
                        if (item.FLAG_TIPO == "N")
                        {
                            flagResultadosEndo = true;
                            App.Respondendo.permiteRedesNeurais = true;
                            ToolbarItems.Remove(btnVisualizar);
                            if (!ToolbarItems.Contains(btnRedeNeural))
                            {
                                ToolbarItems.Add(btnRedeNeural);
                            }
                        }
                        else if (item.FLAG_TIPO == "H")
                        {
                            flagResultadosEndo = true;
                            App.Respondendo.permiteRedesNeurais = false;
                            ToolbarItems.Remove(btnRedeNeural);

                            if (!ToolbarItems.Contains(btnVisualizar))
                            {
                                ToolbarItems.Add(btnVisualizar);
                            }
                        }
                    }
                }

                // No intensity row of type N or H: both neural and dominant are removed and the
                // neural network is disallowed.
                if (!flagResultadosEndo)
                {
                    ToolbarItems.Remove(btnRedeNeural);
                    ToolbarItems.Remove(btnVisualizar);
                    App.Respondendo.permiteRedesNeurais = false;
                }
            }



            // Plot-level rules apply after the mode rules. A cubing remeasurement drops the area
            // items too, a remeasurement with a positive area drops area calculation, and a
            // finalized plot or one marked for removal loses finalize and validate.
            var medicaoParcela = variaveisPageBO.getSppMedicoesParcela(salvaId);
            if (!medicaoParcela.isEmptyOrNull())
            {
                if (medicaoParcela.RemedicaoTipo == "Cubagem")
                {
                    ToolbarItems.Remove(btnRedeNeural);
                    ToolbarItems.Remove(btnVisualizar);
                    ToolbarItems.Remove(btnCalculoArea);
                    App.Respondendo.permiteRedesNeurais = false;

                }
                else if (medicaoParcela.AREA_PARCELA > 0 && medicaoParcela.FLAG_REMEDICAO == "S")
                {
                    ToolbarItems.Remove(btnCalculoArea);
                }

                if (medicaoParcela.FLAG_FINALIZADO == "S" || medicaoParcela.FLAG_ACAO_PARCELA == FLAG_ACAO_PARCELA_VALUES.remove)
                {
                    ToolbarItems.Remove(btnFinalizar);
                    ToolbarItems.Remove(btnValidar);
                }
            }
        }

        /// <summary>
        /// Plots of size type C or A always open the configuration modal. Other plots only open the
        /// area modal when the last save was at the final item, and otherwise get a notice.
        /// </summary>
        private async void BtnCalculoArea_Clicked(object sender, EventArgs e)
        {
            SPP_MEDICOES_PARCELAS par = App.Respondendo.PARCELA;
            if (par.FLAG_TIPO_TAMANHO == "C" || par.FLAG_TIPO_TAMANHO == "A")
            {
                await Navigation.PushModalAsync(new ConfigurarAgrosilPastorilModal());
            }
            else if (isUltimoInput)
            {
                await Navigation.PushModalAsync(new ConfigurarAreaParcela());
            }
            else
            {
                await DisplayAlert(AppResources.descricao, AppResources.finishCurrentOperation, AppResources.ok);
            }
        }

        /// <summary>
        /// The grid gets the current label so it knows which way to switch. The label flips only
        /// when the grid reports success.
        /// </summary>
        private void RedeNeural()
        {
            if (gridsPage.BtnNeural_Clicked(null, null, btnRedeNeural.Text))
            {
                btnRedeNeural.Text = btnRedeNeural.Text == AppResources.viewAll ? AppResources.neuralNetwork : AppResources.viewAll;
            }
        }

        /// <summary>
        /// Filters the grid by the current label, then flips the label between viewAll and the
        /// dominant count. Any exception becomes a notice.
        /// </summary>
        private void BtnVisualizar_Clicked(object sender, EventArgs e)
        {
            try
            {
                gridsPage.BtnDominante_Clicked(null, null, btnVisualizar.Text);
                gridsPage.Reload(btnVisualizar.Text);
                btnVisualizar.Text = btnVisualizar.Text == AppResources.viewAll ? AppResources.viewDominant + "(" + System.Convert.ToInt16(status.AREA_PARCELA / ValorFator).ToString() + ")" : AppResources.viewAll;
            }
            catch (Exception ex)
            {

                DisplayAlert(AppResources.aviso, ex.Message, AppResources.ok);
            }
        }

        /// <summary>
        /// Shows the full DCR_CHAVE of the current item, which fcResponderProximo stores in
        /// descricaoTexto.
        /// </summary>
        void OnLabelClicked()
        {
            DisplayAlert(AppResources.descricao, descricaoTexto, AppResources.ok);
        }

        /// <summary>
        /// Picker to entry: the entry gets the text before the first '-' of the "id - name" item,
        /// trimmed. Example: "12 - Name" gives "12". alterPicker makes the entry handler skip
        /// writing back to the picker.
        /// </summary>
        private void PkListaValores_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!alterText)
            {
                if (pkListaValores.SelectedIndex >= 0)
                {
                    alterPicker = true;
                    eRespostaLista.Text = pkListaValores.Items[pkListaValores.SelectedIndex].Split('-')[0].Trim();
                    alterPicker = false;
                }
            }
            else
            {
                // The change came from the entry handler, which set alterText. It is lowered here
                // instead of writing back.
                alterText = !alterText;
            }

        }


        /***************Responder Proximo*************************/
        private void BtnDireita_Clicked(object sender, EventArgs e)
        {
            if (!botoesDesabilitados)
            {
                btVarProx.IsVisible = true;
            }
            conteudoBotoesLayout.Children.Clear();

            responderProxArvore();
            vPOSICAO = vPosicaoArvore - 1;
            App.Respondendo.Secao = 1;
            stFuste.BackgroundColor = Color.White;
            stArvore.BackgroundColor = Color.FromHex("dbb573");
            fcResponderProximo(null, false);
        }

        /// <summary>
        /// Counters start at 1, so this condition holds for any tree. responderAntArvore keeps the
        /// tree at 1 when already on the first one.
        /// </summary>
        private void BtnEsquerda_Clicked(object sender, EventArgs e)
        {
            if (App.Respondendo.Arvore >= 1)
            {
                if (!botoesDesabilitados)
                {
                    btVarProx.IsVisible = true;
                }
                conteudoBotoesLayout.Children.Clear();
                responderAntArvore();
                App.Respondendo.Fuste = 1;
                App.Respondendo.Secao = 1;
                stFuste.BackgroundColor = Color.White;
                stArvore.BackgroundColor = Color.FromHex("dbb573");
                vPOSICAO = vPosicaoArvore - 1;
                fcResponderProximo(null, false);
            }
        }

        /// <summary>
        /// Next row: the tree goes back to 1, the walk restarts at the tree block, and vPosicaoFila
        /// is set to that same index, so a later row wrap in fcResponderProximo returns there. The
        /// section resets only when a section level exists.
        /// </summary>
        private void BtnCima_Clicked(object sender, EventArgs e)
        {
            if (!botoesDesabilitados)
            {
                btVarProx.IsVisible = true;
            }
            conteudoBotoesLayout.Children.Clear();
            App.Respondendo.Fila = App.Respondendo.Fila + 1;
            App.Respondendo.Arvore = 1;
            vPOSICAO = vPosicaoArvore - 1;
            vPosicaoFila = vPosicaoArvore - 1;
            if (vPosicaoSecao != null)
            {
                App.Respondendo.Secao = 1;
            }
            fcResponderProximo(null, false);
            stFila.BackgroundColor = Color.FromHex("dbb573");
            stArvore.BackgroundColor = Color.White;
            stFuste.BackgroundColor = Color.White;
        }

        /// <summary>
        /// Previous row, only while the row is above 1. Same repositioning as moving up.
        /// </summary>
        private void BtnBaixo_Clicked(object sender, EventArgs e)
        {
            if (!botoesDesabilitados)
            {
                btVarProx.IsVisible = true;
            }
            if (App.Respondendo.Fila > 1)
            {
                conteudoBotoesLayout.Children.Clear();
                App.Respondendo.Fila = App.Respondendo.Fila - 1;
                App.Respondendo.Arvore = 1;
                App.Respondendo.Secao = 1;
                vPOSICAO = vPosicaoArvore - 1;
                vPosicaoFila = vPosicaoArvore - 1;
                if (vPosicaoSecao != null)
                {
                    App.Respondendo.Secao = 1;
                }

                fcResponderProximo(null, false);

                stFila.BackgroundColor = Color.FromHex("dbb573");
                stArvore.BackgroundColor = Color.White;
                stFuste.BackgroundColor = Color.White;
            }
        }

        /// <summary>
        /// Entry to picker. Dots and commas are removed first; that assignment raises this event
        /// again with the cleaned text, which then takes the other branch. The number is matched
        /// against the integer before the '-' of each picker item. Example: typing "07" selects "7
        /// - Name". No match clears the selection.
        /// </summary>
        private void ERespostaLista_TextChanged(object sender, TextChangedEventArgs e)
        {


            //*******Verifica se o usuário digitou um ponto, caso tenha digitado limpa o mesmo
            if (eRespostaLista.Text.Trim().Contains(".") || eRespostaLista.Text.Trim().Contains(","))
            {
                eRespostaLista.Text = eRespostaLista.Text.Replace(",", "").Replace(".", "");
            }
            else
            {
                // alterPicker set means the picker handler wrote this text, so only the flag is
                // lowered.
                if (!alterPicker)
                {
                    if (eRespostaLista.Text != "")
                    {
                        // Non-numeric text matches no item.
                        int encontraLista;
                        bool numeroValido = int.TryParse(eRespostaLista.Text, out encontraLista);
                        //***********Verifica na lista de itens do picker exatamente o que foi digitado
                        string itemSelecionado = string.Empty;
                        bool encontrouItem = false;
                        foreach (string item in pkListaValores.Items)
                        {
                            if (!encontrouItem)
                            {
                                // Convert.ToInt32 accepts the spaces around the number in "7 -
                                // Name".
                                if (numeroValido && System.Convert.ToInt32(item.Split('-')[0]) == encontraLista)
                                {
                                    encontrouItem = true;
                                    if (pkListaValores.SelectedItem != (object)item)
                                    {
                                        // alterText is raised before any programmatic picker
                                        // change, so the picker handler does not copy the item
                                        // back into the entry.
                                        alterText = true;
                                        pkListaValores.SelectedItem = item;
                                    }
                                }
                            }
                            else
                                break;
                        }

                        if (!encontrouItem)
                        {
                            if (pkListaValores.SelectedItem != null)
                            {
                                alterText = true;
                                pkListaValores.SelectedItem = null;
                            }
                        }

                    }
                    else if (pkListaValores.SelectedItem != null)
                    {
                        alterText = true;
                        pkListaValores.SelectedItem = null;
                    }

                }
                else
                {
                    alterPicker = !alterPicker;
                }
            }
        }


        /// <summary>
        /// Finalizes the plot. It needs at least one result for this measurement, planting and
        /// plot, otherwise it shows a notice. Every result of the plot is stamped with the
        /// operation, the plot size, the start time of the first row, the end time now and the
        /// finalized status. The plot is marked finalized, the measurement's real plot count goes
        /// up by one, and the main menu is restored.
        /// </summary>
        public bool ClickaFinalizar()
        {

            SPP_RESULTADOS2 resultados2 = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO &&
                                                                                        a.CD_MEDICAO_PLANTIO == App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO &&
                                                                                        a.CD_MEDICAO_PARCELA == App.Respondendo.PARCELA.CD_MEDICAO_PARCELA).FirstOrDefault();

            if (resultados2 == null)
            {
                DisplayAlert(AppResources.aviso, AppResources.paraFinalizarUmaAmostra, AppResources.ok);
                return base.OnBackButtonPressed();
            }

            List<SPP_RESULTADOS2> listResultados = variaveisPageBO.getListSppResultados2(App.Respondendo.PARCELA.CD_PARCELA);
            var operacao = this.getOperacaoParcela();
            // Without an operation row, both codes are stored as 0.
            var cdOperacao = operacao != null ? operacao.CD_OPERACAO : 0;
            var cdTamanhoParcela = operacao != null ? operacao.CD_TAMANHO_PARCELA : 0;
            var dataFinal = DateTime.Now.ToString();

            listResultados.ForEach(r =>
            {
                r.CD_OPERACAO = cdOperacao;
                r.CD_TAMANHO_PARCELA = cdTamanhoParcela;
                // All rows share the start time of the first row in the order the BO returns them.
                // An empty list leaves nothing to stamp.
                r.DATA_HORA_INICIO = listResultados[0].DATA_HORA_INICIO;
                r.DATA_HORA_FIM = dataFinal;
                r.FINALIZADO = STATUS_APONTAMENTO.finalizado;
                App.Database.Save(r);
            });

            this.final = DateTime.Now;
            var result = this.final - this.tempoInicial;
            var tempoDecorrido = result.TotalSeconds;
            resultados2.CD_OPERACAO = cdOperacao;
            resultados2.CD_TAMANHO_PARCELA = cdTamanhoParcela;
            // Elapsed seconds are added to the plot's stored time. Example: 120 stored plus 45
            // seconds since tempoInicial gives 165.
            resultados2.QTD_TEMPO_COLETA = App.Respondendo.PARCELA.QTD_TEMPO_COLETA + tempoDecorrido;
            resultados2.DATA_HORA_FIM = dataFinal;
            resultados2.FINALIZADO = STATUS_APONTAMENTO.finalizado;

            // Already finalized or marked for removal: no counter or flag changes. The field
            // updates on resultados2 above are only written by the UpdateTable call further down.
            if (status.FLAG_FINALIZADO == "S" || status.FLAG_ACAO_PARCELA == FLAG_ACAO_PARCELA_VALUES.remove)
            {
                return base.OnBackButtonPressed();
            }

            status.FLAG_FINALIZADO = "S";
            try
            {
                // The increased count is written both to the in-memory measurement and, through
                // the SQL update, to every SPP_MEDICOES row of this measurement planting.
                App.Respondendo.MEDICAO.NUM_PARCELAS_REAL = App.Respondendo.MEDICAO.NUM_PARCELAS_REAL + 1;
                App.Database.UpdateTable<SPP_MEDICOES_PARCELAS>(status);
                var queryUpdateMedicoes = "update SPP_MEDICOES set NUM_PARCELAS_REAL= " + App.Respondendo.MEDICAO.NUM_PARCELAS_REAL.ToString() + " where SPP_MEDICOES.CD_MEDICAO_PLANTIO= " + App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO.ToString();

                App.Database.UpdateTable<SPP_RESULTADOS2>(resultados2);
                App.Database.ExecuteEscalar<SPP_MEDICOES>(queryUpdateMedicoes);
                ((MasterDetailPage)App.Navegador.Parent).Master = App.MenuPadrao;

                App.MenuPadrao.Reload();
            }
            catch (Exception ex)
            {
                DisplayAlert(AppResources.erro, ex.Message, AppResources.ok);
            }
            // Calls the base back handling, not this page's override with its confirmation dialog.
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Steps back one item. The index drops by two and fcResponderProximo adds one. Example: 5
        /// becomes 3, and item 4 is shown. flagPrevious, set during the call, makes skipped items
        /// and cubing sections move backwards too.
        /// </summary>
        public void BtVarAnt_Clicked(object sender, EventArgs e)
        {
            flagPrevious = true;
            conteudoBotoesLayout.Children.Clear();
            vPosicaoBack = vPOSICAO;
            vPOSICAO = vPOSICAO - 2;
            fcResponderProximo(null, false);

            if (!botoesDesabilitados)
            {
                btVarProx.IsVisible = true;
            }
            flagPrevious = false;

            // A step before the first item leaves the index negative, so fcResponderProximo showed
            // nothing. The notice appears and the saved index is restored.
            if (vPOSICAO < 0)
            {
                DisplayAlert(AppResources.alert, AppResources.naoExisteItensAnteriores, AppResources.ok);
                vPOSICAO = vPosicaoBack;
            }
        }

        /// <summary>
        /// Saves with the Next button as sender. flagNext makes button items take the collector id
        /// from the entry and skip writing. On success the button grids are cleared before the next
        /// item is built.
        /// </summary>
        private async void BtVarProx_Clicked(object sender, EventArgs e)
        {
            try
            {
                flagNext = true;
                if (await salvarResposta(vPOSICAO.Value, (Button)sender))
                {
                    conteudoBotoes.Children.Clear();
                    conteudoBotoesLayout.Children.Clear();
                    fcResponderProximo(null, false);
                }
                flagNext = false;
            }
            catch (Exception ex)
            {
                DisplayAlert(AppResources.alert, ex.Message, AppResources.ok);
            }
        }

        /// <summary>
        /// Validates the current entry for the item at pos and writes it. It returns false, leaving
        /// the entries as typed, when a check fails or the operator declines a confirmation. In
        /// order: empty list selection, optional empty variable, required and quality-mode
        /// emptiness, validation limits, previous-result rules, cubing heights, then creation or
        /// update of the row, the section diameter rule, saving, and the results list.
        /// </summary>
        public async Task<bool> salvarResposta(int pos, Button botao)
        {
            int respostaAtributo;
            SPP_OBJETIVOS_MEDICAO[] ITENS = lItens.ToArray();

            // Catches a picker-style group item with nothing selected. When buttons are shown, the
            // button layout has children, so this check does not apply.
            if (layoutLista.IsVisible && pkListaValores.SelectedItem == null && conteudoBotoesLayout.Children.Count() == 0)
            {
                await DisplayAlert(AppResources.error, AppResources.empatyFieldError, AppResources.ok);
                return false;
            }

            ocorrencia = 0;
            CultureInfo ci = CultureInfo.CurrentCulture;
            // ITENS was taken before RecarregaListaItensAltura replaces lItens below, so pos and
            // item refer to the list the operator saw.
            item = ITENS[pos];

            // An optional variable left blank is not an error. Any answer stored earlier for this
            // exact tree position is deleted, and the walk may continue. The cubing total height
            // is required below.
            if (!_PERGUNTAOBRIGATORIA && item.FLAG_ORIGEM_ITEM_MEDICAO == FLAG_ORIGEM_ITEM_MEDICAO_VALUES.variavel && item.FLAG_CUB_ALT_TOTAL != FLAG_VALUES.S && String.IsNullOrWhiteSpace(eRespostaVariavelTexto.Text))
            {
                int cdPlantio = objetivo.CD_PLANTIO;
                DeletaResultado2(cdPlantio, App.Respondendo.MEDICAO.CD_MEDICAO, App.Respondendo.PARCELA.CD_PARCELA, App.Respondendo.Arvore, App.Respondendo.Secao, App.Respondendo.Fila, App.Respondendo.Fuste, item.CD_ITENS_MEDICAO);
                return true;
            }
            else
            {

                if (App.Respondendo.MEDICAO.FLAG_CUBAGEM != "S")
                {
                    RecarregaListaItensAltura(App.Respondendo.TIPO_ALTURA);
                }

                // Required items reject an empty string in the entry that the item uses: the list
                // entry for group items, the text entry for others.
                if (_PERGUNTAOBRIGATORIA)
                {
                    if ((item.FLAG_ORIGEM_ITEM_MEDICAO == FLAG_ORIGEM_ITEM_MEDICAO_VALUES.grupoColeta && eRespostaLista.Text == string.Empty) || (item.FLAG_ORIGEM_ITEM_MEDICAO != FLAG_ORIGEM_ITEM_MEDICAO_VALUES.grupoColeta && eRespostaVariavelTexto.Text == string.Empty))
                    {
                        await DisplayAlert(AppResources.error, AppResources.empatyFieldError, AppResources.ok);
                        return false;
                    }
                }

                // Quality mode refuses an answer when both entries are empty or both are null,
                // except for button items.
                if (Constantes.MODOAPP == Constantes.MODO_QUALIDADE && item.FLAG_NATUREZA != FLAG_NATUREZA_VALUES.botoes)
                {
                    if ((eRespostaLista.Text == string.Empty && eRespostaVariavelTexto.Text == string.Empty) || (eRespostaLista.Text == null && eRespostaVariavelTexto.Text == null))
                    {
                        await DisplayAlert(AppResources.error, AppResources.empatyFieldError, AppResources.ok);
                        return false;
                    }
                }

                //******* Carrega limites
                if (item.FLAG_ORIGEM_ITEM_MEDICAO == FLAG_ORIGEM_ITEM_MEDICAO_VALUES.variavel)
                {
                    SPP_GRUPOS_FUNCIONAIS grupoFunc = null;
                    SPP_LIMITES_VALIDACOES limitesValidacoes = variaveisPageBO.getLimitesValidacao(item.CD_ITENS_MEDICAO);

                    // Limits marked exclusive to auditing are ignored unless the measurement is an
                    // audit.
                    if (limitesValidacoes != null && limitesValidacoes.FLAG_EXCLUSIVO_AUDITORIA == FLAG_VALUES.S && App.Respondendo.MEDICAO.FLAG_AUDITORIA == FLAG_VALUES.N)
                        limitesValidacoes = null;


                    if (limitesValidacoes != null)
                    {
                        grupoFunc = variaveisPageBO.getSppGrupoFuncional(limitesValidacoes.CD_GRUPO_FUNCIONAL);
                    }

                    if (eRespostaVariavelTexto.Text != null && eRespostaVariavelTexto.Text != "")
                    {
                        if (limitesValidacoes != null)
                        {
                            // Limits are applied only when they have a functional group, or in
                            // quality mode.
                            if (grupoFunc != null || Constantes.MODOAPP == Constantes.MODO_QUALIDADE)
                            {
                                // Five zones, with the text parsed in the current culture. Example
                                // limits INF 5, AVISO_INF 10, AVISO_SUP 40, SUP 50: 7 asks to
                                // confirm and marks ocorrencia 5; 5 or less is refused; 45 asks to
                                // confirm; 50 or more is refused; 10 through 40 pass with
                                // ocorrencia 0.
                                if (System.Convert.ToDouble(eRespostaVariavelTexto.Text, ci) < System.Convert.ToDouble(limitesValidacoes.NUM_LIMITE_AVISO_INF) && System.Convert.ToDouble(eRespostaVariavelTexto.Text, ci) > System.Convert.ToDouble(limitesValidacoes.NUM_LIMITE_INF))
                                {
                                    if (!await DisplayAlert(AppResources.alert, AppResources.variableOutBoundsContinue, AppResources.yes, AppResources.no))
                                    {
                                        return false;
                                    }
                                    // ocorrencia 5 is stored as CD_OCORRENCIA on the row written
                                    // below, marking a value confirmed outside the warning limits.
                                    ocorrencia = 5;
                                }
                                else if (System.Convert.ToDouble(eRespostaVariavelTexto.Text, ci) <= System.Convert.ToDouble(limitesValidacoes.NUM_LIMITE_INF))
                                {
                                    await DisplayAlert(AppResources.alert, AppResources.variableOutBounds, AppResources.ok);
                                    return false;
                                }
                                else if (System.Convert.ToDouble(eRespostaVariavelTexto.Text, ci) > System.Convert.ToDouble(limitesValidacoes.NUM_LIMITE_AVISO_SUP) && System.Convert.ToDouble(eRespostaVariavelTexto.Text, ci) < System.Convert.ToDouble(limitesValidacoes.NUM_LIMITE_SUP))
                                {
                                    if (!await DisplayAlert(AppResources.alert, AppResources.variableOutBoundsContinue, AppResources.yes, AppResources.no))
                                    {
                                        return false;
                                    }
                                    ocorrencia = 5;
                                }
                                else if (System.Convert.ToDouble(eRespostaVariavelTexto.Text, ci) >= System.Convert.ToDouble(limitesValidacoes.NUM_LIMITE_SUP))
                                {
                                    await DisplayAlert(AppResources.alert, AppResources.variableOutBounds, AppResources.ok);
                                    return false;
                                }
                                else
                                {
                                    ocorrencia = 0;
                                }
                            }
                        }
                    }
                }
            }




            //******* Resultado Anterior
            if (item.FLAG_ORIGEM_ITEM_MEDICAO == FLAG_ORIGEM_ITEM_MEDICAO_VALUES.grupoColeta)
            {
                SPP_RESULTADO_ANTERIOR_GC resultadoAnterior = variaveisPageBO.getResultadoAnterior(item.CD_ITENS_MEDICAO);

                // The previous group result is likewise ignored when it is exclusive to auditing
                // and the measurement is not an audit.
                if (resultadoAnterior != null && resultadoAnterior.FLAG_EXCLUSIVO_AUDITORIA == FLAG_VALUES.S && App.Respondendo.MEDICAO.FLAG_AUDITORIA == FLAG_VALUES.N)
                    resultadoAnterior = null;

                if (resultadoAnterior != null)
                {

                    
                    // The typed or pressed collector id is turned into a group attribute. The query then
                    // looks for a transition rule (origin 'F') from the previous class to the new
                    // one. With no rule found, the change is flagged: only a notice when
                    // CD_VALIDACAO is 0, otherwise the operator has to confirm it.
                    var valorColetor = item.FLAG_NATUREZA == FLAG_NATUREZA_VALUES.botoes && botao != null && !flagNext ? Int32.Parse(botao.Text.Substring(0, botao.Text.IndexOf("-"))) : System.Convert.ToInt32(eRespostaLista.Text);
                    // This lookup matches the collector id over all groups and takes the first
                    // match, while the attribute lookups further down also match the item's group.
                    var valorAtributo=App.Database.Get<SPP_GRUPOS_ATRIBUTOS>().Where(g=>g.ID_COLETOR==valorColetor).FirstOrDefault().CD_GRUPO_ATRIBUTO;
                    int classificacao = System.Convert.ToInt32(resultadoAnterior.CD_CLASSE_GRUPO_ATRIB);
                    string sqlClassificacoes = @"select *
                                                    from SPP_CLASSIFICACOES a
                                                    where cd_itens_medicao = {0} and origem = 'F'
                                                    AND EXISTS(SELECT NULL FROM spp_grupos_funcionais X WHERE X.CD_GRUPO_FUNCIONAL = A.VALOR_INICIO AND X.CD_GRUPO_ATRIBUTO = {1})
                                                    AND EXISTS(SELECT NULL FROM spp_grupos_funcionais X WHERE X.CD_GRUPO_FUNCIONAL = A.VALOR_FIM AND X.CD_GRUPO_ATRIBUTO = {2})";
                    // Fills the item, the previous class and the new attribute into the {0}, {1}
                    // and {2} placeholders.
                    sqlClassificacoes = string.Format(sqlClassificacoes, item.CD_ITENS_MEDICAO, classificacao, valorAtributo);

                    var lista = App.Database.ExecuteEscalar<SPP_CLASSIFICACOES>(sqlClassificacoes);

                    if (lista.Count() == 0)
                    {
                        if (resultadoAnterior.CD_VALIDACAO == 0)
                        {
                            await DisplayAlert(AppResources.informationCollectionValue, AppResources.filledValueDifferent, AppResources.ok);
                        }
                        else if (!await DisplayAlert(AppResources.informationCollectionValue, AppResources.filledValueDifferentContinue, AppResources.yes, AppResources.no))
                        {
                            return false;
                        }
                    }
                }
            }


            else
            {

                // For variables the rule reads "previous OPERADOR new". Example: previous 20,
                // operator ">", new 18 gives 20 > 18, which triggers the notice or the
                // confirmation. An operator not listed makes no comparison and gives no warning,
                // although its text would read as equal.
                SPP_RESULTADO_ANTERIOR_VAR resultadoAnterior = variaveisPageBO.getResultadoAnteriorVar(item.CD_ITENS_MEDICAO);

                if (resultadoAnterior != null && resultadoAnterior.FLAG_EXCLUSIVO_AUDITORIA == FLAG_VALUES.S && App.Respondendo.MEDICAO.FLAG_AUDITORIA == FLAG_VALUES.N)
                    resultadoAnterior = null;

                if (resultadoAnterior != null)
                {
                    bool isResultAlreadyCompleted = false;
                    string operacao;
                    // Builds the localized operator word for the message. Any operator other than
                    // the five listed reads as equal.
                    operacao = resultadoAnterior.OPERADOR_VALIDACAO == ">=" ? AppResources.greaterEqual : resultadoAnterior.OPERADOR_VALIDACAO == ">" ? AppResources.greater : resultadoAnterior.OPERADOR_VALIDACAO == "<=" ? AppResources.lessEqual : resultadoAnterior.OPERADOR_VALIDACAO == "<" ? AppResources.less : resultadoAnterior.OPERADOR_VALIDACAO == "!=" ? AppResources.different : AppResources.equal;


                    if (resultadoAnterior.OPERADOR_VALIDACAO == ">=")
                    {
                        isResultAlreadyCompleted = resultadoAnterior.VALOR_RESULTADO >= System.Convert.ToDouble(eRespostaVariavelTexto.Text, ci);
                    }
                    else if (resultadoAnterior.OPERADOR_VALIDACAO == ">")
                    {
                        isResultAlreadyCompleted = resultadoAnterior.VALOR_RESULTADO > System.Convert.ToDouble(eRespostaVariavelTexto.Text, ci);
                    }
                    else if (resultadoAnterior.OPERADOR_VALIDACAO == "<")
                    {
                        isResultAlreadyCompleted = resultadoAnterior.VALOR_RESULTADO < System.Convert.ToDouble(eRespostaVariavelTexto.Text, ci);
                    }
                    else if (resultadoAnterior.OPERADOR_VALIDACAO == "<=")
                    {
                        isResultAlreadyCompleted = resultadoAnterior.VALOR_RESULTADO <= System.Convert.ToDouble(eRespostaVariavelTexto.Text, ci);
                    }
                    else if (resultadoAnterior.OPERADOR_VALIDACAO == "!=")
                    {
                        isResultAlreadyCompleted = resultadoAnterior.VALOR_RESULTADO != System.Convert.ToDouble(eRespostaVariavelTexto.Text, ci);
                    }
                    else if (resultadoAnterior.OPERADOR_VALIDACAO == "==")
                    {
                        isResultAlreadyCompleted = resultadoAnterior.VALOR_RESULTADO == System.Convert.ToDouble(eRespostaVariavelTexto.Text, ci);
                    }



                    if (isResultAlreadyCompleted)
                    {
                        if (resultadoAnterior.CD_VALIDACAO == 0)
                        {
                            await DisplayAlert(AppResources.informationCollectionValue, (AppResources.previousValue + "(" + resultadoAnterior.VALOR_RESULTADO.ToString() + ") " + AppResources.itIs + " " + operacao + " " + AppResources.completedResult), AppResources.ok);
                        }
                        else if (!await DisplayAlert(AppResources.informationCollectionValue, (AppResources.previousValue + "(" + resultadoAnterior.VALOR_RESULTADO.ToString() + ") " + AppResources.itIs + " " + operacao + " " + AppResources.completedResultContinue), AppResources.yes, AppResources.no))
                        {
                            return false;
                        }
                    }
                }
            }

            //******* Cubagem
            if (App.Respondendo.MEDICAO.FLAG_CUBAGEM != FLAG_VALUES.N)
            {
                if (item.FLAG_CUB_ALT_TOTAL == FLAG_VALUES.S)
                {
                    if (eRespostaVariavelTexto.Text == "")
                    {
                        await DisplayAlert(AppResources.error, AppResources.empatyFieldError, AppResources.ok);
                        return false;
                    }
                    ALTURA_CUB_MAX = System.Convert.ToDouble(eRespostaVariavelTexto.Text, ci);
                }

                if (item.FLAG_CUB_SEC_ALT == FLAG_VALUES.S)
                {
                    // An empty section height counts as 0, so it passes the limit check.
                    double alturaSecao = eRespostaVariavelTexto.Text == "" ? 0 : System.Convert.ToDouble(eRespostaVariavelTexto.Text, ci);
                    if (alturaSecao > ALTURA_CUB_MAX)
                    {
                        await DisplayAlert(AppResources.error, AppResources.maxHeightExceededError + "(" + ALTURA_CUB_MAX.ToString() + ") ," + AppResources.typeAgain, AppResources.ok);
                        eRespostaVariavelTexto.Focus();
                        return false;
                    }
                    ALTURA_CUB_ATUAL = ALTURA_CUB_ATUAL > alturaSecao ? ALTURA_CUB_ATUAL : alturaSecao;
                }
            }


            if (item.FLAG_ORIGEM_ITEM_MEDICAO == FLAG_ORIGEM_ITEM_MEDICAO_VALUES.grupoColeta)
            {
                eRespostaLista.Placeholder = "";
            }
            else
            {
                eRespostaVariavelTexto.Placeholder = "";
            }

            // The row already stored for this item at the current position, if any. resultadoNovo
            // records whether a new row will be created, which the diameter rule uses.
            SPP_RESULTADOS2 result = variaveisPageBO.getResultadosPageSalvaResposta(item.CD_ITENS_MEDICAO, App.Respondendo.MEDICAO.CD_PLANTIO);
            bool resultadoNovo = result == null;

            // Next on a button item with nothing stored is refused for required items or in
            // quality mode, except for items at level 3.
            if (result == null && flagNext && item.FLAG_NATUREZA == "B")
            {
                if (_PERGUNTAOBRIGATORIA || Constantes.MODOAPP == Constantes.MODO_QUALIDADE)
                {
                    if (item.NIVEL != 3)
                    {
                        await DisplayAlert(AppResources.error, AppResources.empatyFieldError, AppResources.ok);
                        return false;
                    }
                }
            }

            // Next on a button item never writes. A button item is answered only by pressing one
            // of its buttons.
            if (flagNext && item.FLAG_NATUREZA == FLAG_NATUREZA_VALUES.botoes)
                return true;



            // A level-3 item shares one stored row across trees. When that row has the same key
            // and origin, it is reused instead of creating a new one.
            SPP_RESULTADOS2 resultNivel3 = variaveisPageBO.getResultadosPageNivel3(item.CD_CHAVE, App.Respondendo.MEDICAO.CD_PLANTIO, App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO);
            if (resultNivel3 != null)
            {
                if (item.CD_NIVEL == 3 && resultNivel3.FLAG_ORIGEM_ITEM_MEDICAO == item.FLAG_ORIGEM_ITEM_MEDICAO && resultNivel3.CD_CHAVE == item.CD_CHAVE)
                {
                    result = resultNivel3;
                }
            }


            // A new row takes its keys and position from App.Respondendo and the item. It is saved
            // at once when the plot is editable, so the diameter rule below can delete it by Id if
            // it is refused.
            if (result == null)
            {
                result = new SPP_RESULTADOS2();

                //********** Relativo às POSIÇÕES NO GRID
                result.posicaocoluna = item.POS_COLUMN;
                //********* SALVA OS IDs para ligar ao plantio e a medicao
                result.CD_PLANTIO = App.Respondendo.MEDICAO.CD_PLANTIO;
                result.CD_MEDICAO = App.Respondendo.MEDICAO.CD_MEDICAO;
                result.CD_MEDICAO_PLANTIO = App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO;
                result.CD_ITENS_MEDICAO = item.CD_ITENS_MEDICAO;
                result.CD_USUARIO = App.usuarioLogado.cdUsuario;
                result.CD_PARCELA = App.Respondendo.PARCELA.CD_PARCELA;

                result.ID_PROJETO = App.Respondendo.MEDICAO.ID_PROJETO;
                result.ID_REGIAO = App.Respondendo.MEDICAO.ID_REGIAO;
                result.CD_TALHAO = App.Respondendo.MEDICAO.CD_TALHAO;

                result.NUM_ARVORE = App.Respondendo.Arvore;
                result.NUM_FILA = App.Respondendo.Fila;
                result.NUM_FUSTE = App.Respondendo.Fuste;
                result.NUM_SECAO = App.Respondendo.Secao;
                result.CD_MEDICAO_PARCELA = App.Respondendo.PARCELA.CD_MEDICAO_PARCELA;

                result.CORD_X = App.Respondendo.PARCELA.COORD_X;
                result.CORD_Y = App.Respondendo.PARCELA.COORD_Y;
                result.CD_NIVEL = item.CD_NIVEL;
                result.DATA_MEDICAO = DateTime.Now;

                result.CD_OPERACAO = App.Respondendo.CD_OPERACAO != null ? App.Respondendo.CD_OPERACAO.Value : 0;

                result.CD_CHAVE = (int)item.CD_CHAVE;
                result.nomeChave = item.NOM_CHAVE;
                result.FLAG_ORIGEM_ITEM_MEDICAO = item.FLAG_ORIGEM_ITEM_MEDICAO;
                result.CD_OBJETIVO_MEDICAO = item.CD_OBJETIVO_MEDICAO;
                result.NRO_PARCELA = App.Respondendo.PARCELA.NRO_PARCELA;
                result.CD_TAMANHO_PARCELA = App.Respondendo.CD_TAMANHO_PARCELA;
                result.CD_OCORRENCIA = ocorrencia;
                result.CD_FORNECEDOR = App.Respondendo.MEDICAO.CD_FORNECEDOR;
                result.CD_UNIDADE_GESTAO = App.Respondendo.MEDICAO.CD_UNIDADE_GESTAO;
                result.ManagementUnit = App.Respondendo.MEDICAO.CD_UNIDADE_GESTAO.ToString();

                // New rows reuse the plot's existing start time, so all rows of a plot share one
                // start.
                result.DATA_HORA_INICIO = getHoraInicio();
                result.FINALIZADO = STATUS_APONTAMENTO.naoFinalizado;
                if (App.Respondendo.PARCELA.FLAG_FINALIZADO != "S" && App.Respondendo.PARCELA.FLAG_ACAO_PARCELA != FLAG_ACAO_PARCELA_VALUES.remove)
                {
                    App.Database.Save(result);
                }

            }



            // Button answers parse the id before '-' from the "id-name" text built by CriaBotao.
            // Example: "3-Name" gives 3, which becomes the attribute of the item's group and the
            // stored value.
            if (item.FLAG_NATUREZA == FLAG_NATUREZA_VALUES.botoes)
            {
                if (botao != null)
                {
                    respostaAtributo = Int32.Parse(botao.Text.Substring(0, botao.Text.IndexOf("-")));
                    result.CD_GRUPO_ATRIBUTO = item.FLAG_ORIGEM_ITEM_MEDICAO != FLAG_ORIGEM_ITEM_MEDICAO_VALUES.grupoColeta ? 0 : lsAtributos.Where(a => a.ID_COLETOR == respostaAtributo && a.CD_GRUPO == item.CD_CHAVE).First().CD_GRUPO_ATRIBUTO;
                    result.VLR_VARIAVEL = item.FLAG_ORIGEM_ITEM_MEDICAO == FLAG_ORIGEM_ITEM_MEDICAO_VALUES.grupoColeta ? System.Convert.ToDouble(respostaAtributo, ci) : System.Convert.ToDouble(Int32.Parse(botao.Text.Substring(botao.Text.IndexOf("-"), botao.Text.Length)), ci);
                    String flagFuste = item.FLAG_ORIGEM_ITEM_MEDICAO != FLAG_ORIGEM_ITEM_MEDICAO_VALUES.grupoColeta ? FLAG_VALUES.N : lsAtributos.Where(a => a.ID_COLETOR == respostaAtributo && a.CD_GRUPO == item.CD_CHAVE).First().FLAG_FUSTE;
                    // Sticky: once any answer picks a shaft-flagged attribute, BIFURCADA stays set
                    // until fcResponderProximo clears it at the next wrap.
                    if (item.FLAG_ORIGEM_ITEM_MEDICAO == FLAG_ORIGEM_ITEM_MEDICAO_VALUES.grupoColeta)
                        BIFURCADA = BIFURCADA || flagFuste == FLAG_VALUES.S ? true : false;
                }
            }
            else
            {
                try
                {
                    int CD_ATRIBUTO = 0;
                    if (eRespostaLista.Text != "" && pkListaValores.SelectedItem != null)
                    {
                        CD_ATRIBUTO = System.Convert.ToInt32(System.Convert.ToString(pkListaValores.SelectedItem.ToString()[0]));
                    }
                    // Group items map the typed collector id to an attribute of the item's group.
                    // First throws when no attribute matches, and the outer catch turns that into
                    // a notice and false.
                    if (item.FLAG_ORIGEM_ITEM_MEDICAO != FLAG_ORIGEM_ITEM_MEDICAO_VALUES.variavel)
                    {
                        respostaAtributo = item.FLAG_ORIGEM_ITEM_MEDICAO != FLAG_ORIGEM_ITEM_MEDICAO_VALUES.grupoColeta && eRespostaLista.Text == "" ? CD_ATRIBUTO : eRespostaLista.Text == "" ? CD_ATRIBUTO : Int32.Parse(eRespostaLista.Text);
                        result.CD_GRUPO_ATRIBUTO = item.FLAG_ORIGEM_ITEM_MEDICAO != FLAG_ORIGEM_ITEM_MEDICAO_VALUES.grupoColeta ? 0 : lsAtributos.Where(a => a.ID_COLETOR == respostaAtributo && a.CD_GRUPO == item.CD_CHAVE).First().CD_GRUPO_ATRIBUTO;
                        result.nome_atributo = eRespostaVariavelTexto.Text;
                        String flagFuste = item.FLAG_ORIGEM_ITEM_MEDICAO != FLAG_ORIGEM_ITEM_MEDICAO_VALUES.grupoColeta ? FLAG_VALUES.N : lsAtributos.Where(a => a.ID_COLETOR == respostaAtributo && a.CD_GRUPO == item.CD_CHAVE).First().FLAG_FUSTE;
                        if (item.FLAG_ORIGEM_ITEM_MEDICAO == FLAG_ORIGEM_ITEM_MEDICAO_VALUES.grupoColeta)
                            BIFURCADA = BIFURCADA || flagFuste == FLAG_VALUES.S ? true : false;
                    }
                    try
                    {
                        // Group items store the typed id as the value. Variables parse the text in
                        // the current culture, and an empty text counts as 0.0. When parsing
                        // throws, the catch keeps the raw text in TXT_VARIAVEL and leaves
                        // VLR_VARIAVEL as it was. fcResponderProximo shows VLR_VARIAVEL only when
                        // TXT_VARIAVEL is empty.
                        result.VLR_VARIAVEL = item.FLAG_ORIGEM_ITEM_MEDICAO == FLAG_ORIGEM_ITEM_MEDICAO_VALUES.grupoColeta ? eRespostaLista.Text == "" ? CD_ATRIBUTO : System.Convert.ToDouble(eRespostaLista.Text, ci) : eRespostaVariavelTexto.Text == "" ? 0.0 : System.Convert.ToDouble(eRespostaVariavelTexto.Text, ci);
                        result.nome_atributo = eRespostaVariavelTexto.Text;
                        result.TXT_VARIAVEL = "";
                        result.CD_OCORRENCIA = ocorrencia;
                    }
                    catch (Exception)
                    {
                        result.TXT_VARIAVEL = item.FLAG_ORIGEM_ITEM_MEDICAO == FLAG_ORIGEM_ITEM_MEDICAO_VALUES.grupoColeta ? eRespostaLista.Text == "" ? CD_ATRIBUTO.ToString() : eRespostaLista.Text : eRespostaVariavelTexto.Text == "" ? "0" : eRespostaVariavelTexto.Text;
                    }

                }
                catch (Exception ex)
                {
                    DisplayAlert(AppResources.aviso, ex.Message, AppResources.ok);
                    return false;
                }
            }
            // Along the stem, a section diameter may not exceed the one stored for the section
            // below it (Secao - 1) on the same tree and shaft. The first section has nothing to
            // compare with. A refused value stays in the entry, and a row created for it is removed.
            if (item.FLAG_CUB_SEC_DI == FLAG_VALUES.S)
            {
                SPP_RESULTADOS2 resultadoDiametroAnterior1 = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_PLANTIO == objetivo.CD_PLANTIO && a.CD_MEDICAO == objetivo.CD_MEDICAO && a.CD_PARCELA == App.Respondendo.PARCELA.CD_PARCELA && a.NUM_ARVORE == App.Respondendo.Arvore && a.NUM_FILA == App.Respondendo.Fila && a.NUM_FUSTE == App.Respondendo.Fuste && a.NUM_SECAO == (App.Respondendo.Secao - 1) && a.CD_ITENS_MEDICAO == item.CD_ITENS_MEDICAO).FirstOrDefault();
                if (resultadoDiametroAnterior1 != null)
                {
                    if (result.VLR_VARIAVEL > resultadoDiametroAnterior1.VLR_VARIAVEL)
                    {
                        if (resultadoNovo)
                            App.Database.Delete<SPP_RESULTADOS2>(result.Id);
                        await DisplayAlert(AppResources.error, AppResources.diamterLargerPreviousError, AppResources.ok);
                        return false;
                    }
                }

            }
            // The entries are cleared only after every check has passed. A refused answer stays in
            // them.
            eRespostaLista.Text = "";
            eRespostaVariavelTexto.Text = "";




            textoGrid = btnVisualizar.Text == AppResources.viewAll ? AppResources.viewDominant + "(" + System.Convert.ToInt16(status.AREA_PARCELA / ValorFator).ToString() + ")" : AppResources.viewAll;


            // The first save on another tree clears the last-values label and restarts its
            // counter.
            if (arvoreAnterior != App.Respondendo.Arvore)
            {
                lbUltimoValor.Text = "";
                pulaLinha = 0;
            }

            // Finalized plots and plots marked for removal are never written. The same rule guards
            // the first save of new rows.
            if (App.Respondendo.PARCELA.FLAG_FINALIZADO != "S" && App.Respondendo.PARCELA.FLAG_ACAO_PARCELA != FLAG_ACAO_PARCELA_VALUES.remove)
            {
                App.Database.Save(result);
            }


            // Only non-button, non-level-3 answers of editable plots reach the results list.
            if (item.FLAG_NATUREZA != FLAG_NATUREZA_VALUES.botoes && resultNivel3 == null && App.Respondendo.PARCELA.FLAG_FINALIZADO != "S" && App.Respondendo.PARCELA.FLAG_ACAO_PARCELA != FLAG_ACAO_PARCELA_VALUES.remove)
            {
                if (App.Respondendo.MEDICAO.FLAG_CUBAGEM == "S")
                {
                    addResultadosListagem(result);
                }
                else
                {
                    int intCountLista = lItens.Count();
                    int aux;
                    if (vPOSICAO == null)
                    {
                        aux = 0;
                    }
                    else
                    {
                        aux = vPOSICAO.Value + 1;
                    }
                    if (aux == intCountLista)
                    {
                        aux = vPOSICAO.Value;
                    }

                    // Example: with 8 items, saving at pos 7 marks the last input, which unlocks
                    // the plot-area modal.
                    isUltimoInput = intCountLista == pos + 1;
                    addResultadosListagem(result);
                }
            }
            arvoreAnterior = App.Respondendo.Arvore;
            pulaLinha++;

            // Read-only plot: when this row matches the last stored row of the plot by group and
            // item name, Next and the right arrow are disabled.
            if (App.Respondendo.PARCELA.FLAG_FINALIZADO == "S" || App.Respondendo.PARCELA.FLAG_ACAO_PARCELA == FLAG_ACAO_PARCELA_VALUES.remove)
            {
                var last = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_MEDICAO_PARCELA == App.Respondendo.PARCELA.CD_MEDICAO_PARCELA && a.CD_PARCELA == App.Respondendo.PARCELA.CD_PARCELA && a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO && a.CD_MEDICAO_PLANTIO == App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO).LastOrDefault();
                if (result.GRUPO == last.GRUPO && result.NOMEITEMMEDICAO == last.NOMEITEMMEDICAO)
                {
                    btVarProx.IsEnabled = false;
                    btnDireita.IsEnabled = false;
                }
            }

            // After each save, the area and note toolbar items appear once the plot has any stored
            // result. For nivel2 the lookup also matches CD_PARCELA.
            configBtnCalcMedicao();

            ToolbarItems.Remove(btnDescricao);
            Int32 cdMedicaoParcela = (Int32)App.Respondendo.PARCELA.CD_MEDICAO_PARCELA;
            Int32 cdMedicao = (Int32)App.Respondendo.MEDICAO.CD_MEDICAO;
            Boolean hasResultado2;
            if (App.Respondendo.nivelTotal == "nivel2")
            {
                hasResultado2 = !variaveisPageBO.getSppResultados2(cdMedicaoParcela, App.Respondendo.PARCELA.CD_PARCELA, cdMedicao).isEmptyOrNull();
            }
            else
            {
                hasResultado2 = !variaveisPageBO.getSppResultados2(cdMedicaoParcela, cdMedicao).isEmptyOrNull();
            }

            if (hasResultado2)
            {
                ToolbarItems.Add(btnDescricao);
            }

            createBtnFakeData();
            return true;
        }

        /// <summary>
        /// Returns the start time stored on the plot's existing results, or the current time as
        /// text when there are none.
        /// </summary>
        private string getHoraInicio()
        {

            SPP_RESULTADOS2 resultado = variaveisPageBO.getSppResultados2(App.Respondendo.PARCELA.CD_MEDICAO_PARCELA, App.Respondendo.PARCELA.CD_MEDICAO);

            if (resultado.isEmptyOrNull())
            {
                return DateTime.Now.ToString();
            }

            return resultado.DATA_HORA_INICIO;
        }

        /// <summary>
        /// Adds the answer to the list group row for its tree or section, found by the cubing or
        /// normal query. The item name is appended to the group's text and saved, and the group
        /// replaces its old entry in ResultadosPage.retGrupo. A new group is created only for
        /// levels other than 2 and 3, so plot and stand items get none.
        /// </summary>
        private void addResultadosListagem(SPP_RESULTADOS2 resultado)
        {
            SPP_RESULTADOS_LIST_GROUP listaGrupo;
            if (App.Respondendo.MEDICAO.FLAG_CUBAGEM == "S")
            {
                listaGrupo = variaveisPageBO.getSppResultadoListGroupByCubagem(resultado);
            }
            else
            {
                listaGrupo = variaveisPageBO.getSppResultadoListGroup(resultado);
            }


            if (!listaGrupo.isEmptyOrNull())
            {
                listaGrupo.NOMEITEMMEDICAO = listaGrupo.NOMEITEMMEDICAO + resultado.nome_variavel;
                App.Database.Save(listaGrupo);
                try
                {
                    // Find runs on a copy and returns null when no entry has this Id. The removal
                    // then targets the shared collection itself.
                    var resultadoGrupoAntigo = ResultadosPage.retGrupo.ToList().Find(a => a.Id == listaGrupo.Id);
                    if (!resultadoGrupoAntigo.isEmptyOrNull())
                        ResultadosPage.retGrupo.Remove(resultadoGrupoAntigo);

                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

                // With buttons enabled the changed group goes to the top of the shared list; with
                // buttons disabled it is appended.
                if (!botoesDesabilitados)
                {
                    // The shared list is changed on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ResultadosPage.retGrupo.Insert(0, listaGrupo);
                
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ResultadosPage.retGrupo.Add(listaGrupo);
                    });
                }
            }
            else
            {
                if (resultado.CD_NIVEL != 2 && resultado.CD_NIVEL != 3)
                {
                    SPP_RESULTADOS_LIST_GROUP novoGrupo = new SPP_RESULTADOS_LIST_GROUP();
                    novoGrupo.NOMEITEMMEDICAO = resultado.nome_variavel;
                    novoGrupo.CD_MEDICAO_PARCELA = resultado.CD_MEDICAO_PARCELA;
                    novoGrupo.CD_MEDICAO_PLANTIO = resultado.CD_MEDICAO_PLANTIO;
                    novoGrupo.CD_MEDICAO = resultado.CD_MEDICAO;
                    novoGrupo.CD_PARCELA = resultado.CD_PARCELA;
                    novoGrupo.NUM_ARVORE = resultado.NUM_ARVORE;
                    novoGrupo.NUM_FILA = resultado.NUM_FILA;
                    novoGrupo.NUM_FUSTE = resultado.NUM_FUSTE;
                    novoGrupo.NUM_SECAO = resultado.NUM_SECAO;
                    novoGrupo.CD_NIVEL = resultado.CD_NIVEL;
                    novoGrupo.CD_PLANTIO = resultado.CD_PLANTIO;
                    App.Database.Save(novoGrupo);

                    if (!botoesDesabilitados)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ResultadosPage.retGrupo.Insert(0, novoGrupo);

                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ResultadosPage.retGrupo.Add(novoGrupo);
                        });
                    }
                }
            }
        }


        /// <summary>
        /// Next tree. Dominant mode moves cyclically through the list. Example with
        /// [(1,3,1),(2,5,1),(4,2,1)]: at (2,5,1) the next is (4,2,1); at (4,2,1) it wraps to
        /// (1,3,1). Only the normal walk resets section, shaft and cubing heights.
        /// </summary>
        private void responderProxArvore()
        {
            try
            {
                if (DOMINANTES && !ARRARVORESDOMINANTES.isEmptyOrNull())
                {
                    Tuple<int, int, int> item = ARRARVORESDOMINANTES.Where(x => x.Item1 == (App.Respondendo.Fila) && x.Item2 == (App.Respondendo.Arvore) && x.Item3 == (App.Respondendo.Fuste)).FirstOrDefault();
                    // When the current position is not in the list, item is null and pos is -1,
                    // and the walk moves on to the first tree of the list.
                    int pos = ARRARVORESDOMINANTES.IndexOf<Tuple<int, int, int>>(item);
                    if (pos < 0 || ARRARVORESDOMINANTES[pos] != ARRARVORESDOMINANTES.Last())
                    {
                        App.Respondendo.Fila = ARRARVORESDOMINANTES[pos + 1].Item1;
                        App.Respondendo.Arvore = ARRARVORESDOMINANTES[pos + 1].Item2;
                        App.Respondendo.Fuste = ARRARVORESDOMINANTES[pos + 1].Item3;
                    }
                    else
                    {
                        App.Respondendo.Fila = ARRARVORESDOMINANTES.FirstOrDefault().Item1;
                        App.Respondendo.Arvore = ARRARVORESDOMINANTES.FirstOrDefault().Item2;
                        App.Respondendo.Fuste = ARRARVORESDOMINANTES.FirstOrDefault().Item3;
                    }

                }
                else
                {
                    App.Respondendo.Arvore = App.Respondendo.Arvore + 1;
                    App.Respondendo.Secao = 1;
                    App.Respondendo.Fuste = 1;
                    ALTURA_CUB_MAX = 0;
                    ALTURA_CUB_ATUAL = 0;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Previous tree, the mirror of responderProxArvore. In dominant mode the first position,
        /// or one not in the list, goes to the last triple. In the normal walk the tree never goes
        /// below 1.
        /// </summary>
        private void responderAntArvore()
        {
            try
            {
                if (DOMINANTES)
                {
                    Tuple<int, int, int> item = ARRARVORESDOMINANTES.Where(x => x.Item1 == (App.Respondendo.Fila) && x.Item2 == (App.Respondendo.Arvore) && x.Item3 == (App.Respondendo.Fuste)).FirstOrDefault();
                    int pos = ARRARVORESDOMINANTES.IndexOf<Tuple<int, int, int>>(item);
                    if (pos >= 0 && ARRARVORESDOMINANTES[pos] != ARRARVORESDOMINANTES.FirstOrDefault())
                    {
                        App.Respondendo.Fila = ARRARVORESDOMINANTES[pos - 1].Item1;
                        App.Respondendo.Arvore = ARRARVORESDOMINANTES[pos - 1].Item2;
                        App.Respondendo.Fuste = ARRARVORESDOMINANTES[pos - 1].Item3;
                    }
                    else
                    {
                        App.Respondendo.Fila = ARRARVORESDOMINANTES.LastOrDefault().Item1;
                        App.Respondendo.Arvore = ARRARVORESDOMINANTES.LastOrDefault().Item2;
                        App.Respondendo.Fuste = ARRARVORESDOMINANTES.LastOrDefault().Item3;
                    }

                }
                else
                {
                    App.Respondendo.Arvore = App.Respondendo.Arvore > 1 ? App.Respondendo.Arvore - 1 : App.Respondendo.Arvore;
                    App.Respondendo.Secao = 1;
                    App.Respondendo.Fuste = 1;
                    ALTURA_CUB_MAX = 0;
                    ALTURA_CUB_ATUAL = 0;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Moves to the next item and builds its screen. vPOSICAO goes up by one, wraps at the end
        /// of the list, passes over skippable items by recursion, reloads any stored answer and
        /// sets up entries, buttons and labels. resultado is replaced by the stored answer of the
        /// item. puloColeta is true only for calls made while skipping or when resuming at a stored
        /// result.
        /// </summary>
        public async void fcResponderProximo(SPP_RESULTADOS2 resultado = null, bool foco = true, bool puloColeta = false)
        {
            int lItensCount = lItens.Count();
            var lItensArray = lItens.ToArray();

            eRespostaLista.Placeholder = "";
            eRespostaVariavelTexto.Placeholder = "";
            CultureInfo ci = CultureInfo.CurrentCulture;

            //******* Verificação
            if (App.Respondendo.MEDICAO.FLAG_CUBAGEM == "S" && vPosicaoSecao == null)
            {
                if (!lItens.Any(a => a.FLAG_CUB_ALT_TOTAL == "S"))
                {
                    await DisplayAlert(AppResources.error, AppResources.mesuaremetCubeCollectionError, AppResources.ok);
                    await Navigation.PopAsync(true);
                }
            }

            // With no items there is nothing to collect, so the page closes after the notice. A
            // failed pop is ignored.
            if (lItensCount == 0)
            {
                await DisplayAlert(AppResources.error, AppResources.noItensCollectError, AppResources.ok);
                try
                {

                    await Navigation.PopAsync(true);
                }
                catch { }

                return;
            }


            // Callers set the index one before the item they want shown, because of this
            // increment.
            if (vPOSICAO == null)
            {
                vPOSICAO = 0;
            }
            else
            {
                vPOSICAO = vPOSICAO + 1;
            }

            // When a skip is reached while stepping back, two more are taken off after the
            // increment, so the walk keeps moving backwards past skippable items.
            if (flagPrevious && puloColeta)
            {
                vPOSICAO = vPOSICAO - 2;
            }

            // Stepping back inside section 2 or higher onto an item that is not a section item
            // jumps to the start of the section block, so tree items are not revisited from a
            // later section.
            if (flagPrevious && App.Respondendo.MEDICAO.FLAG_CUBAGEM == "S" && vPOSICAO >= 0 && lItensArray[vPOSICAO.Value].NIVEL != 0 && App.Respondendo.Secao > 1)
            {
                vPOSICAO = vPosicaoSecao;
            }
            // End of the list. The first matching case decides where to wrap: section (cubing),
            // shaft, stand with fimMedicao, tree, row, or else index 0.
            if (vPOSICAO >= lItensCount)
            {
                if (vPosicaoSecao != null)
                {
                    // The tree or shaft ends when the suggested height of the next section is
                    // above the total height, or when the highest section reached the total.
                    // Example: total 20 with next suggestion 22 ends the tree; suggestion 12 with
                    // ATUAL 8 goes to section + 1.
                    if (variaveisPageBO.getVlrSugeridoCubagem(App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO, App.Respondendo.Secao + 1, ALTURA_CUB_MAX) > ALTURA_CUB_MAX || ALTURA_CUB_ATUAL >= ALTURA_CUB_MAX)
                    {
                        if (BIFURCADA)
                        {
                            App.Respondendo.Fuste += 1;
                            stFuste.BackgroundColor = Color.FromHex("dbb573");
                            stArvore.BackgroundColor = Color.White;
                        }
                        else
                        {
                            responderProxArvore();
                            App.Respondendo.Fuste = 1;
                            stFuste.BackgroundColor = Color.White;
                            stArvore.BackgroundColor = Color.FromHex("dbb573");
                        }
                        App.Respondendo.Cova += 1;
                        if (BIFURCADA)
                            vObjFuste++;
                        else
                            vObjArvore++;
                        // No minus one here, because the increment has already been applied. The
                        // tree block is shown directly.
                        vPOSICAO = vPosicaoArvore;
                    }
                    else
                    {
                        //Caso tenha uma próxima seção, aumenta o valor e vai pra ela
                        App.Respondendo.Secao += 1;
                        vObjSecao++;
                        vPOSICAO = vPosicaoSecao;
                    }
                }
                else if (vPosicaoFuste != null)
                {
                    // With a shaft level, every wrap goes to the next shaft and the tree and row
                    // cases below are not reached.
                    App.Respondendo.Fuste += 1;
                    vObjFuste++;
                    vPOSICAO = vPosicaoFuste;
                }
                else if (vPosicaoTalhao != null && fimMedicao)
                {
                    if (await DisplayAlert(AppResources.measurementCompleted, AppResources.measurementCompletedMessage, AppResources.yes, AppResources.no))
                    {
                        gridsPage.BtnFinalizar_Clicked(null, null, this);
                        return;

                    }
                    else
                    {
                        vPOSICAO = 0;
                    }
                }
                else if (vPosicaoArvore != null)
                {
                    //Caso tenha uma próxima árvore, aumenta seu valor e volta para que valor na coluna, chamando a atualização do NEXT
                    if (BIFURCADA)
                    {
                        App.Respondendo.Fuste += 1;
                        stFuste.BackgroundColor = Color.FromHex("dbb573");
                        stArvore.BackgroundColor = Color.White;
                    }
                    else
                    {
                        try
                        {
                            responderProxArvore();
                        }
                        catch (Exception ex)
                        {
                            DisplayAlert(AppResources.aviso, ex.Message, AppResources.ok);
                        }
                        App.Respondendo.Fuste = 1;
                        stFuste.BackgroundColor = Color.White;
                        stArvore.BackgroundColor = Color.FromHex("dbb573");
                    }
                    App.Respondendo.Cova += 1;
                    if (BIFURCADA)
                        vObjFuste++;
                    else
                        vObjArvore++;
                    vPOSICAO = vPosicaoArvore;
                }
                else if (vPosicaoFila != null)
                {
                    App.Respondendo.Fila++;
                    vObjFila++;
                    vPOSICAO = vPosicaoFila;
                }
                else
                {
                    vPOSICAO = 0;
                }

                // A shaft flag applies only to the wrap that follows it.
                BIFURCADA = false;
            }

            // A negative index, such as a step before the first item, leaves the current screen
            // unchanged.
            if (vPOSICAO == null || vPOSICAO < 0)
            {
                return;
            }

            item = lItensArray[(int)vPOSICAO];

            if (item.CD_NIVEL == 1)
            {
                lbArvorePrincipal.Text = item.DCR_NIVEL != null ? item.DCR_NIVEL : AppResources.tree;
            }

            //********** Valor padrão quando o valor estiver liberado, preenche com o valor padrão
            if (item.VLR_PADRAO != 0)
            {
                eRespostaVariavelTexto.Text = item.VLR_PADRAO.ToString();
            }

            //Caso a pergunta seja obrigatoria
            _PERGUNTAOBRIGATORIA = false;

            Boolean isPulavel = variaveisPageBO.VerificaPulaVariavel(item);

            //******** Verifica se ?ltimo item foi chegado na lista
            if (lItens.IndexOf(item) + 1 >= lItens.Count)
            {
                fimMedicao = variaveisPageBO.VerificaFinalMedicao(lItens);
            }

            _PERGUNTAOBRIGATORIA = variaveisPageBO.VerificaPerguntaObrigatoria(item);

            // A skippable item is passed over by recursing into the next one. In quality mode, any
            // stored answer for this tree, section, row and shaft is deleted first, so no value
            // remains for a skipped item. The rest of this method does not run for the skipped
            // item.
            if (isPulavel)
            {

                if (qualidade)
                {
                    SPP_RESULTADOS2 objetivosMedicaoQualidade;
                    objetivosMedicaoQualidade = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_PLANTIO == objetivo.CD_PLANTIO && a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO && a.CD_PARCELA == App.Respondendo.PARCELA.CD_PARCELA && a.NUM_ARVORE == App.Respondendo.Arvore && a.NUM_SECAO == App.Respondendo.Secao && a.NUM_FILA == App.Respondendo.Fila && a.NUM_FUSTE == App.Respondendo.Fuste && a.CD_ITENS_MEDICAO == item.CD_ITENS_MEDICAO).FirstOrDefault();
                    if (objetivosMedicaoQualidade != null)
                    {
                        App.Database.Delete<SPP_RESULTADOS2>(objetivosMedicaoQualidade.Id);
                    }
                }


                // The skipped item is not shown. The recursive call moves one more step in the
                // current direction.
                fcResponderProximo(null, true, true);
                return;
            }


            //***********Salvar o estado de cubagem caso necessario itr apenas na altura do tronco
            if (item.FLAG_CUB_ALT_TOTAL == FLAG_VALUES.S)
            {
                ID_ITEM_MEDICAO_CUB_ALT_TOTAL = (int)item.CD_ITENS_MEDICAO;
            }
            if (item.FLAG_CUB_SEC_ALT == FLAG_VALUES.S)
            {
                ID_ITEM_MEDICAO_CUB_SEC_ALT = (int)item.CD_ITENS_MEDICAO;
            }

            _NIVELATUAL = item.NIVEL;

            resultado = variaveisPageBO.getResultadosPage(item.CD_ITENS_MEDICAO, App.Respondendo.MEDICAO.CD_PLANTIO);
            SPP_RESULTADOS2 result;
            // Restores the cubing state of the current tree from the database: its total height
            // and the stored height of the current section, which becomes ALTURA_CUB_ATUAL.
            if (ITEM_ALTURA_TOTAL != null)
            {
                result = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_PLANTIO == objetivo.CD_PLANTIO && a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO && a.CD_PARCELA == App.Respondendo.PARCELA.CD_PARCELA && a.NUM_ARVORE == App.Respondendo.Arvore && a.CD_ITENS_MEDICAO == ITEM_ALTURA_TOTAL.CD_ITENS_MEDICAO).FirstOrDefault();
                if (result != null)
                {
                    ALTURA_CUB_MAX = System.Convert.ToDouble(result.VLR_VARIAVEL, ci);
                }

                if (ITEM_ALTURA_PARCIAL != null)
                {
                    result = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_PLANTIO == objetivo.CD_PLANTIO && a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO && a.CD_PARCELA == App.Respondendo.PARCELA.CD_PARCELA && a.NUM_ARVORE == App.Respondendo.Arvore && a.NUM_SECAO == App.Respondendo.Secao && a.CD_ITENS_MEDICAO == ITEM_ALTURA_PARCIAL.CD_ITENS_MEDICAO).FirstOrDefault();
                    if (result != null)
                        ALTURA_CUB_ATUAL = result.VLR_VARIAVEL;
                }

            }

            //************** Verificação de Read Only
            //Não esta como read-Only

            if (item.FLAG_READ_ONLY == FLAG_VALUES.N)
            {
                eRespostaVariavelTexto.IsEnabled = true;
            }
            else
            {
                //********* Esta como read-Only
                eRespostaVariavelTexto.IsEnabled = false;
            }

            SPP_RESULTADOS2 result3 = variaveisPageBO.getResultadosPageNivel3(item.CD_CHAVE, objetivo.CD_PLANTIO, objetivo.CD_OBJETIVO_MEDICAO);

            // A level-3 item without its own row takes the shared level-3 row with the same key
            // and origin.
            if (result3 != null)
            {
                if (resultado == null && item.CD_NIVEL == 3 && result3.FLAG_ORIGEM_ITEM_MEDICAO == item.FLAG_ORIGEM_ITEM_MEDICAO && result3.CD_CHAVE == item.CD_CHAVE)
                {
                    resultado = result3;
                }
            }


            // A stored answer fills both entries and leaves them editable only on editable plots.
            // An empty TXT_VARIAVEL means the value is numeric.
            if (resultado != null)
            {
                if (item.FLAG_READ_ONLY == FLAG_VALUES.N)
                {
                    eRespostaVariavelTexto.IsEnabled = (App.Respondendo.PARCELA.FLAG_FINALIZADO != "S" && App.Respondendo.PARCELA.FLAG_ACAO_PARCELA != FLAG_ACAO_PARCELA_VALUES.remove);
                }
                eRespostaLista.IsEnabled = (App.Respondendo.PARCELA.FLAG_FINALIZADO != "S" && App.Respondendo.PARCELA.FLAG_ACAO_PARCELA != FLAG_ACAO_PARCELA_VALUES.remove);
                eRespostaVariavelTexto.Text = resultado.TXT_VARIAVEL == "" ? resultado.VLR_VARIAVEL.ToString() : resultado.TXT_VARIAVEL;
                eRespostaLista.Text = resultado.VLR_VARIAVEL.ToString();
            }


            //*********** Itens a Medir

            else if (item.NIVEL == 3)
            {
                resultado = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_PLANTIO == objetivo.CD_PLANTIO && a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO && a.CD_ITENS_MEDICAO == item.CD_ITENS_MEDICAO).FirstOrDefault();
                if (resultado != null)
                {
                    eRespostaVariavelTexto.Text = resultado.TXT_VARIAVEL == "" ? resultado.VLR_VARIAVEL.ToString("F", ci) : resultado.TXT_VARIAVEL;
                    eRespostaLista.Text = resultado.VLR_VARIAVEL.ToString();
                    if (await salvarResposta(vPOSICAO.Value, null))
                    {
                        fcResponderProximo(null, false, false);
                    }
                }
            }
            // Previous is hidden on the first item. It is shown when the item before is at level 1
            // or 5, and hidden when a level-1 item follows a level 2 or 3 item, so stepping back
            // does not leave the tree block for plot or stand items.
            if (vPOSICAO == 0)
            {
                btVarAnt.Text = string.Empty;
                btVarAnt.IsEnabled = false;
                btVarAnt.IsVisible = false;
            }
            else
            {
                SPP_OBJETIVOS_MEDICAO itemAnterior = null;
                if (vPOSICAO - 1 >= 0)
                {
                    itemAnterior = lItensArray[(int)vPOSICAO - 1];
                }
                else
                {
                    return;
                }

                if (itemAnterior.CD_NIVEL == 1 || itemAnterior.CD_NIVEL == 5)
                {
                    btVarAnt.Text = AppResources.previous;
                    btVarAnt.IsEnabled = true;
                    if (!botoesDesabilitados)
                        btVarAnt.IsVisible = true;
                }
                else
                {
                    if (!botoesDesabilitados && itemAnterior != null)
                    {
                        btVarAnt.Text = AppResources.previous;
                        btVarAnt.IsEnabled = true;
                        btVarAnt.IsVisible = true;
                    }
                    if (itemAnterior.CD_NIVEL == 2 || itemAnterior.CD_NIVEL == 3)
                    {
                        if (lItensArray[(int)vPOSICAO].CD_NIVEL == 1)
                        {
                            btVarAnt.Text = string.Empty;
                            btVarAnt.IsEnabled = false;
                            btVarAnt.IsVisible = false;
                        }
                    }
                }
            }

            // Items outside levels 1 and 5 hide the arrows while the disable toggle is on the
            // toolbar. Levels 1 and 5 show them unless disabled, with up and down hidden for
            // cubing.
            if (item.CD_NIVEL != 1 && item.CD_NIVEL != 5)
            {
                //O item atual é diferente de 1 ou 5
                if (base.ToolbarItems.Contains(desabilitar))
                {
                    btnBaixo.IsEnabled = false;
                    btnBaixo.IsVisible = false;
                    btnCima.IsEnabled = false;
                    btnCima.IsVisible = false;
                    btnDireita.IsEnabled = false;
                    btnDireita.IsVisible = false;
                    btnEsquerda.IsEnabled = false;
                    btnEsquerda.IsVisible = false;
                }
            }
            else if (item.CD_NIVEL == 1 || item.CD_NIVEL == 5)
            {
                if (!botoesDesabilitados)
                {
                    if (App.Respondendo.MEDICAO.FLAG_CUBAGEM == "S")
                    {
                        btnBaixo.IsEnabled = false;
                        btnBaixo.IsVisible = false;

                        btnCima.IsEnabled = false;
                        btnCima.IsVisible = false;
                    }
                    else
                    {
                        btnBaixo.IsEnabled = true;
                        btnBaixo.IsVisible = true;

                        btnCima.IsEnabled = true;
                        btnCima.IsVisible = true;
                    }


                    btnDireita.IsEnabled = true;
                    btnDireita.IsVisible = true;

                    btnEsquerda.IsEnabled = true;
                    btnEsquerda.IsVisible = true;
                }
            }

            //************Controla a apresentação do botão Next
            if (vPOSICAO + 1 >= lItensCount)
            {
                if (vPosicaoArvore != null)
                {
                    btVarProx.Text = AppResources.next;
                    btVarProx.IsEnabled = true;
                    if (!botoesDesabilitados)
                        btVarProx.IsVisible = true;
                }
                else
                {
                    btVarProx.Text = string.Empty;
                    btVarProx.IsEnabled = false;
                    if (!botoesDesabilitados)
                        btVarProx.IsVisible = false;
                }
            }
            else
            {
                if (lItensArray[(int)vPOSICAO + 1] != null)
                {
                    btVarProx.Text = AppResources.next;
                    btVarProx.IsEnabled = true;
                    if (!botoesDesabilitados)
                        btVarProx.IsVisible = true;
                }
                else
                {
                    btVarProx.Text = "";
                    btVarProx.IsEnabled = false;
                    if (!botoesDesabilitados)
                        btVarProx.IsVisible = false;
                }
            }

            //Todos os dados enviados nao sao editaveis
            if (App.Respondendo.PARCELA.FLAG_FINALIZADO == "S" || App.Respondendo.PARCELA.FLAG_ACAO_PARCELA == FLAG_ACAO_PARCELA_VALUES.remove)
            {
                try
                {
                    var teste = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_MEDICAO_PARCELA == App.Respondendo.PARCELA.CD_MEDICAO_PARCELA && a.CD_PARCELA == App.Respondendo.PARCELA.CD_PARCELA && a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO && a.CD_MEDICAO_PLANTIO == App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO && a.GRUPO == resultado.GRUPO && a.NOMEITEMMEDICAO == resultado.NOMEITEMMEDICAO).Count();
                    if (teste > 0)
                    {
                        btVarProx.IsEnabled = false;
                        eRespostaLista.IsEnabled = false;
                        eRespostaVariavelTexto.IsEnabled = false;
                    }
                }
                catch
                {
                    DisplayAlert(AppResources.alert, AppResources.naoExisteMaisColeta, AppResources.ok);
                    btVarProx.IsEnabled = false;
                    eRespostaLista.IsEnabled = false;
                    eRespostaVariavelTexto.IsEnabled = false;
                }

            }

            // Long names are cut. Example: a 25-character name shows its first 20 characters in
            // upper case followed by "...".
            lbDescricaoVar.Text = item.NOM_CHAVE.Length > 20 ? item.NOM_CHAVE.Substring(0, 20).ToUpper() + "..." : item.NOM_CHAVE.ToUpper();
            descricaoTexto = item.DCR_CHAVE;
            // The current group and level are published on App.Respondendo for other pages.
            App.Respondendo.CD_GRUPO = item.CD_CHAVE;
            App.Respondendo.CD_NIVEL_GRUPO = item.CD_NIVEL;

            lbUnidade.Text = item.UNIDADE_MEDIDA == null ? "" : "/" + item.UNIDADE_MEDIDA;

            if (item.FLAG_NATUREZA != FLAG_NATUREZA_VALUES.botoes)
            {
                //************************ TipoDado
                eRespostaLista.Keyboard = (item.FLAG_ORIGEM_ITEM_MEDICAO == FLAG_ORIGEM_ITEM_MEDICAO_VALUES.grupoColeta ? Keyboard.Numeric : (item.FLAG_NATUREZA == FLAG_NATUREZA_VALUES.numerico ? Keyboard.Numeric : Keyboard.Text));
                eRespostaVariavelTexto.Keyboard = (item.FLAG_ORIGEM_ITEM_MEDICAO == FLAG_ORIGEM_ITEM_MEDICAO_VALUES.grupoColeta ? Keyboard.Numeric : (item.FLAG_NATUREZA == FLAG_NATUREZA_VALUES.numerico ? Keyboard.Numeric : Keyboard.Text));
            }

            // A section-height item reads the configuration for the current section number. When
            // none exists the tree has no more sections, so the walk moves to the next tree and
            // refreshPosicao shows its first item.
            if (item.FLAG_CUB_SEC_ALT == FLAG_VALUES.S)
            {
                SPP_CONFIG_SECOES secoesConfig = App.Database.Get<SPP_CONFIG_SECOES>().Where(a => a.CD_OBJETIVO_MEDICAO == App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO && a.NUM_SEQ == App.Respondendo.Secao).FirstOrDefault();
                if (secoesConfig == null)
                {
                    responderProxArvore();
                    refreshPosicao();
                    stFuste.BackgroundColor = Color.White;
                    stArvore.BackgroundColor = Color.FromHex("dbb573");
                }
                else
                {
                    // Only an empty entry gets a suggestion: the absolute VLR_ALTURA when
                    // FLAG_RELATIVO is N, else that percentage of the total height. Example: total
                    // 20 with relative 25 gives 5.
                    string res = eRespostaVariavelTexto.Text == "" ? secoesConfig.FLAG_RELATIVO == "N" ? System.Convert.ToDouble(secoesConfig.VLR_ALTURA, ci).ToString() : System.Convert.ToDouble(((ALTURA_CUB_MAX * System.Convert.ToDouble(secoesConfig.VLR_ALTURA)) / 100), ci).ToString() : eRespostaVariavelTexto.Text;
                    eRespostaVariavelTexto.Text = res;
                }


            }

            // Group items show their attributes as buttons or as picker entries. Variables show
            // the text entry and clear any buttons left from the previous item.
            if (item.FLAG_ORIGEM_ITEM_MEDICAO == FLAG_ORIGEM_ITEM_MEDICAO_VALUES.grupoColeta)
            {
                conteudoBotoesLayout.Children.Clear();
                conteudoBotoes.Children.Clear();
                int col = 0;
                int row = 0;
                List<SPP_GRUPOS_ATRIBUTOS> atributosAdicionar = variaveisPageBO.getListaAtributos((int)item.CD_CHAVE);
                if (atributosAdicionar.Count() > 0)
                {
                    pkListaValores.Items.Clear();
                    if (item.FLAG_NATUREZA == FLAG_NATUREZA_VALUES.botoes)
                    {
                        eRespostaLista.IsVisible = false;
                        pkListaValores.IsVisible = false;

                        foreach (SPP_GRUPOS_ATRIBUTOS ga in atributosAdicionar)
                        {
                            // Id 0 and the first button go straight into the button layout,
                            // followed by the grid. Later buttons fill the grid three per row, and
                            // the column counter wraps after column 2.
                            if (ga.ID_COLETOR == 0)
                            {

                                Button btn = CriaBotao(ga.ID_COLETOR.ToString(), ga.NOM_GRUPO_ATRIBUTO);
                                if (resultado != null)
                                {
                                    btn.IsEnabled = (App.Respondendo.PARCELA.FLAG_FINALIZADO != "S" && App.Respondendo.PARCELA.FLAG_ACAO_PARCELA != FLAG_ACAO_PARCELA_VALUES.remove);
                                }

                                conteudoBotoesLayout.Children.Add(btn);
                                conteudoBotoesLayout.Children.Add(conteudoBotoes);
                            }
                            else
                            {
                                if (conteudoBotoesLayout.Children.Count == 0)
                                {
                                    Button btn = CriaBotao(ga.ID_COLETOR.ToString(), ga.NOM_GRUPO_ATRIBUTO);
                                    if (resultado != null)
                                    {
                                        btn.IsEnabled = (App.Respondendo.PARCELA.FLAG_FINALIZADO != "S" && App.Respondendo.PARCELA.FLAG_ACAO_PARCELA != FLAG_ACAO_PARCELA_VALUES.remove);
                                    }
                                    conteudoBotoesLayout.Children.Add(btn);
                                    conteudoBotoesLayout.Children.Add(conteudoBotoes);
                                }
                                else
                                {
                                    Button btn = CriaBotao(ga.ID_COLETOR.ToString(), ga.NOM_GRUPO_ATRIBUTO);
                                    if (resultado != null)
                                    {
                                        btn.IsEnabled = (App.Respondendo.PARCELA.FLAG_FINALIZADO != "S" && App.Respondendo.PARCELA.FLAG_ACAO_PARCELA != FLAG_ACAO_PARCELA_VALUES.remove);
                                    }
                                    conteudoBotoes.Children.Add(btn, col, row);
                                }
                                if (col == 2)
                                {
                                    col = 0;
                                    row = row + 1;
                                }
                                else
                                {
                                    col++;
                                }

                            }

                        }
                    }
                    else
                    {
                        foreach (SPP_GRUPOS_ATRIBUTOS ga in atributosAdicionar)
                        {
                            // The "id - name" format is what PkListaValores_SelectedIndexChanged,
                            // ERespostaLista_TextChanged and carregaValor parse and match.
                            pkListaValores.Items.Add(ga.ID_COLETOR + " - " + ga.NOM_GRUPO_ATRIBUTO);
                        }
                        eRespostaLista.IsVisible = true;
                        pkListaValores.IsVisible = true;

                    }

                    layoutTexto.IsVisible = false;
                    layoutLista.IsVisible = true;

                    // Called after the entries hold the stored answer, so the picker or button
                    // selection matches it.
                    carregaValor();
                }
            }
            else
            {
                layoutTexto.IsVisible = true;
                layoutLista.IsVisible = false;
                conteudoBotoes.Children.Clear();
                conteudoBotoesLayout.Children.Clear();
            }

            lbFuste.Text = App.Respondendo.Fuste.ToString();

            // The level picks the header: 3 shows the stand label, 2 the plot label, 4 and 1 the
            // row, tree and shaft counters, 0 the section column.
            if (item.NIVEL == 3)
            {
                _NIVELATUAL = 3;
                lbTalhao.IsVisible = true;
                lbParcela.IsVisible = false;
                stFilaArvoreFuste.IsVisible = false;
            }
            else if (item.NIVEL == 2)
            {
                _NIVELATUAL = 2;
                lbTalhao.IsVisible = false;
                lbParcela.IsVisible = true;
                stFilaArvoreFuste.IsVisible = false;
            }
            else if (item.NIVEL == 4)
            {

                _NIVELATUAL = 4;
                lbTalhao.IsVisible = false;
                lbParcela.IsVisible = false;
                stFilaArvoreFuste.IsVisible = true;
            }
            else if (item.NIVEL == 1)
            {
                _NIVELATUAL = 1;
                if (!BIFURCADA)
                {
                    // At indexes 2 to 4 the highlight goes to the shaft when the shaft is not 1,
                    // and to the tree otherwise.
                    if (vPOSICAO == 2 || vPOSICAO == 3 || vPOSICAO == 4)
                    {
                        if ((lbFuste.Text != "1"))
                        {
                            stFuste.BackgroundColor = Color.FromHex("dbb573");
                            stArvore.BackgroundColor = Color.White;
                            stSecao.BackgroundColor = Color.White;
                        }
                        else
                        {
                            stArvore.BackgroundColor = Color.FromHex("dbb573");
                            stSecao.BackgroundColor = Color.White;
                            stFuste.BackgroundColor = Color.White;
                        }
                        stFila.BackgroundColor = Color.White;
                    }
                }

                lbTalhao.IsVisible = false;
                lbParcela.IsVisible = false;
                stFuste.IsVisible = true;
                stFila.IsVisible = true;
                stSecao.IsVisible = false;
                stFilaArvoreFuste.IsVisible = true;
            }
            else if (item.NIVEL == 0)
            {
                _NIVELATUAL = 0;
                lbTalhao.IsVisible = false;
                lbParcela.IsVisible = false;
                stFuste.IsVisible = false;
                stFila.IsVisible = false;
                stSecao.IsVisible = true;
                stSecao.BackgroundColor = Color.FromHex("dbb573");
                stFuste.BackgroundColor = Color.White;
                stArvore.BackgroundColor = Color.White;
                stFilaArvoreFuste.IsVisible = true;
            }

            lbFila.Text = App.Respondendo.Fila.ToString();
            lbArvore.Text = App.Respondendo.Arvore.ToString();
            lbSecao.Text = App.Respondendo.Secao.ToString();
            lbFila.HorizontalTextAlignment = TextAlignment.Center;
            lbArvore.HorizontalTextAlignment = TextAlignment.Center;
            lbFuste.HorizontalTextAlignment = TextAlignment.Center;

            // The keyboard opens only for editable, non-button items of an editable plot: in the
            // list entry for group items, in the text entry for variables.
            if (item.FLAG_ORIGEM_ITEM_MEDICAO == FLAG_ORIGEM_ITEM_MEDICAO_VALUES.grupoColeta && item.FLAG_NATUREZA != FLAG_NATUREZA_VALUES.botoes && (App.Respondendo.PARCELA.FLAG_FINALIZADO != "S" && App.Respondendo.PARCELA.FLAG_ACAO_PARCELA != FLAG_ACAO_PARCELA_VALUES.remove) && item.FLAG_READ_ONLY == FLAG_VALUES.N)
            {
                eRespostaLista.ShowKeyboard();
            }
            else if (item.FLAG_ORIGEM_ITEM_MEDICAO == FLAG_ORIGEM_ITEM_MEDICAO_VALUES.variavel && item.FLAG_NATUREZA != FLAG_NATUREZA_VALUES.botoes && (App.Respondendo.PARCELA.FLAG_FINALIZADO != "S" && App.Respondendo.PARCELA.FLAG_ACAO_PARCELA != FLAG_ACAO_PARCELA_VALUES.remove) && item.FLAG_READ_ONLY == FLAG_VALUES.N)
            {
                eRespostaVariavelTexto.ShowKeyboard();
            }
        }

        /// <summary>
        /// Creates the controls the constructor places into its layouts. The navigation and arrow
        /// buttons get their click handlers here.
        /// </summary>
        private void criaLayout()
        {
            //botoes navegacao
            btVarProx = new Button
            {
                Text = "",
                BackgroundColor = Color.FromHex("51657E"),
                BorderRadius = 5,
                TextColor = Color.White,
                FontSize = 18,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontAttributes = FontAttributes.Bold,
                MinimumHeightRequest = 60
            };


            btVarAnt = new Button
            {
                Text = "",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("89362c"),
                BorderRadius = 5,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                MinimumHeightRequest = 60
            };

            btVarProx.Clicked += BtVarProx_Clicked;
            btVarAnt.Clicked += BtVarAnt_Clicked;

            //Botões direcionais
            btnCima = new Button { Image = "arrowTop.png", BackgroundColor = Color.FromHex("#29009b"), TextColor = Color.White, BorderRadius = 5 };
            btnCima.Clicked += BtnCima_Clicked;
            btnBaixo = new Button { Image = "arrowDown.png", BackgroundColor = Color.FromHex("#29009b"), TextColor = Color.White, BorderRadius = 5 };
            btnBaixo.Clicked += BtnBaixo_Clicked;
            btnEsquerda = new Button { Image = "arrowLeft.png", BackgroundColor = Color.FromHex("5FA078"), TextColor = Color.White, BorderRadius = 5, FontSize = 14 };
            btnEsquerda.Clicked += BtnEsquerda_Clicked;
            btnDireita = new Button { Image = "arrowRight.png", BackgroundColor = Color.FromHex("5FA078"), TextColor = Color.White, BorderRadius = 5, FontSize = 14 };
            btnDireita.Clicked += BtnDireita_Clicked;

            btnConfigurarArea = new Button
            {
                BackgroundColor = Color.FromHex("5FA078"),
                TextColor = Color.White,
                BorderRadius = 5,
                FontSize = 16
            };

            layoutLista = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Children =
                {
                    eRespostaLista,pkListaValores
                }
            };

            lbDescricaoVar = new Label
            {
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                HeightRequest = heightLabel,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.Start
            };
            // Tapping the truncated name shows the full description.
            lbDescricaoVar.GestureRecognizers.Add(new TapGestureRecognizer((view) =>
            {
                OnLabelClicked();
            }));

            lbUnidade = new Label
            {
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                HeightRequest = heightLabel,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.End
            };

            lbFila = new Label { FontSize = 24, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.Transparent, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand };
            lbArvore = new Label { FontSize = 24, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.Transparent, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand };
            lbFuste = new Label { FontSize = 24, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.Transparent, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand };
            lbSecao = new Label { FontSize = 24, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.Transparent, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand };

            lbTalhao = new Label { FontSize = 24, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.FromHex("374E6F"), HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start };
            lbParcela = new Label { FontSize = 24, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.FromHex("9385D8"), HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start };

            layoutTexto = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Children =
                {
                    eRespostaVariavelTexto,lbUnidade
                }
            };

            lbUltimoValor = new Label
            {
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.Start
            };
        }

        /// <summary>
        /// Prefers the operation matching both the current operation code and the plot size.
        /// Otherwise it asks the BO for the default of the measurement objective and prescription.
        /// </summary>
        private SPP_OPERACOES getOperacaoParcela()
        {
            SPP_OPERACOES operacao = null;

            operacao = App.Database.Get<SPP_OPERACOES>().Where(x => x.CD_OPERACAO == App.Respondendo.CD_OPERACAO &&
                                                                    x.CD_TAMANHO_PARCELA == App.Respondendo.CD_TAMANHO_PARCELA).FirstOrDefault();
            if (operacao == null)
            {
                operacao = variaveisPageBO.getOperacaoParcelaPadrao(App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO, App.Respondendo.MEDICAO.CD_PRESCRICAO);
            }

            return operacao;
        }

        /// <summary>
        /// Restores the visible selection for a stored answer: the picker item starting with "id -
        /// ", or otherwise the button whose text starts with "id-". With no answer, the picker
        /// shows its first item.
        /// </summary>
        private void carregaValor()
        {
            //*********** Atualiza o valor EntryText e PickerText
            string pegaresprima = pkListaValores.Items.Where(a => string.IsNullOrEmpty(eRespostaLista.Text) || a.StartsWith(eRespostaLista.Text + " - ")).FirstOrDefault();
            string pegaresp = eRespostaLista.Text + " - ";

            if (pegaresprima != null && pegaresprima != "")
            {
                pkListaValores.SelectedIndex = pkListaValores.Items.IndexOf(pegaresprima);
            }
            else if (pegaresp != null && pegaresp != " - ")
            {
                int verificaResultado = 0;
                foreach (Button btns in conteudoBotoesLayout.Children)
                {
                    pegaresp = pegaresp.Replace(" ", "");
                    if (btns.Text.StartsWith(pegaresp))
                    {
                        btns.BackgroundColor = Color.FromHex("#5FA078");
                        verificaResultado = 1;
                        break;
                    }
                    else
                    {
                        verificaResultado = 1;
                        break;
                    }
                }
                if (verificaResultado == 1)
                {
                    foreach (Button btns in conteudoBotoes.Children)
                    {
                        pegaresp = pegaresp.Replace(" ", "");
                        if (btns.Text.StartsWith(pegaresp))
                        {
                            btns.BackgroundColor = Color.FromHex("#5FA078");
                            break;
                        }
                    }
                }
                verificaResultado = 0;
            }
        }

        /// <summary>
        /// Caches the first index of each level, filling only fields that are still null, so values
        /// from an earlier list stay cached. It ends with the index at -1, so the next
        /// fcResponderProximo shows item 0.
        /// </summary>
        public void refreshPosicao(bool prox = true)
        {
            vPOSICAO = 0;
            foreach (SPP_OBJETIVOS_MEDICAO lobj in lItens)
            {
                if (lobj.NIVEL == 2 && vPosicaoParcela == null)
                {
                    vPosicaoParcela = vPOSICAO;
                }
                if (lobj.NIVEL == 3 && vPosicaoTalhao == null)
                {
                    vPosicaoTalhao = vPOSICAO;
                }
                if (lobj.NIVEL == 4 && vPosicaoFuste == null)
                {
                    vPosicaoFuste = vPOSICAO;
                }
                if (lobj.NIVEL == 1 && vPosicaoArvore == null)
                {
                    vPosicaoArvore = vPOSICAO;
                }
                if (App.Respondendo.MEDICAO.FLAG_CUBAGEM == "S" && lobj.NIVEL == 0 && vPosicaoSecao == null)
                {
                    vPosicaoSecao = vPOSICAO;
                }

                vPOSICAO = vPOSICAO == null ? null : vPOSICAO + 1;
            }
            vPOSICAO = -1;

            if (prox)
            {
                fcResponderProximo(null, true, false);
            }
        }

        /// <summary>
        /// Each time the page appears, it reloads the list with the defaults, stops any running
        /// location listener, registers itself as Current, refreshes the toolbar and photo icon,
        /// and puts focus back on the entry of the current item.
        /// </summary>
        protected override async void OnAppearing()
        {
            reloadListaMedicoes();
            var locator=Plugin.Geolocator.CrossGeolocator.Current;
            if (locator.IsListening)
            {
                await locator.StopListeningAsync();
            }

            Current = this;
            configBtnCalcMedicao();
            configBtnObservacao();


            salvaId = App.Respondendo.PARCELA.CD_MEDICAO_PARCELA;
            status = App.Respondendo.PARCELA;
            btnVisualizar.Text = AppResources.viewDominant + "(" + System.Convert.ToInt16(status.AREA_PARCELA / ValorFator).ToString() + ")";
            btnFoto.Icon = QuantidadeParcela() == 0 ? "btnTakePhotoExclamtion.png" : "btnTakePhoto.png";

            if (item != null)
            {
                if (item.FLAG_ORIGEM_ITEM_MEDICAO == FLAG_ORIGEM_ITEM_MEDICAO_VALUES.grupoColeta && item.FLAG_NATUREZA != FLAG_NATUREZA_VALUES.botoes && (App.Respondendo.PARCELA.FLAG_FINALIZADO != "S" && App.Respondendo.PARCELA.FLAG_ACAO_PARCELA != FLAG_ACAO_PARCELA_VALUES.remove) && item.FLAG_READ_ONLY == "N")
                    eRespostaLista.Focus();
                else if (item.FLAG_NATUREZA != FLAG_NATUREZA_VALUES.botoes && (App.Respondendo.PARCELA.FLAG_FINALIZADO != "S" && App.Respondendo.PARCELA.FLAG_ACAO_PARCELA != FLAG_ACAO_PARCELA_VALUES.remove) && item.FLAG_READ_ONLY == "N")
                    eRespostaVariavelTexto.Focus();

            }

            // TIPO_ALTURA is set to false and then toggled, so it ends true unless the current
            // item is itself a height item.
            if (App.Respondendo.MEDICAO.FLAG_CUBAGEM != "S")
            {
                App.Respondendo.TIPO_ALTURA = false;
                BtnAltura_Clicked(null, null);
            }
            if (variaveisPageBO == null)
            {
                variaveisPageBO = new VariaveisPageBO();
            }

            // The operation code stored here goes into every new result row.
            App.Respondendo.CD_OPERACAO = variaveisPageBO.getOperacaoResultado();

            base.OnAppearing();
        }

        /// <summary>
        /// True when the plot already has results for this measurement. The area and note toolbar
        /// items depend on it.
        /// </summary>
        private Boolean hasDataSaved()
        {
            return !variaveisPageBO.getSppResultados2(App.Respondendo.PARCELA.CD_MEDICAO_PARCELA, App.Respondendo.MEDICAO.CD_MEDICAO).isEmptyOrNull();
        }

        /// <summary>
        /// Removing before adding keeps the item from appearing twice. The label also takes the
        /// plot's current area.
        /// </summary>
        private void configBtnCalcMedicao()
        {
            ToolbarItems.Remove(btnCalculoArea);
            btnCalculoArea.Text = AppResources.calculateArea + "(" + App.Respondendo.PARCELA.AREA_PARCELA.ToString() + ")";
            if (hasDataSaved())
            {
                ToolbarItems.Add(btnCalculoArea);
            }
        }

        private void configBtnObservacao()
        {
            ToolbarItems.Remove(btnDescricao);
            if (hasDataSaved())
            {
                ToolbarItems.Add(btnDescricao);
            }
        }

        /// <summary>
        /// On an editable plot, leaving needs confirmation, asked on the main thread. Collection
        /// time is added and the timer restarted whether or not the operator leaves. Returning true
        /// stops the default back handling.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (this.status.FLAG_FINALIZADO != "S" && status.FLAG_ACAO_PARCELA != FLAG_ACAO_PARCELA_VALUES.remove)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert(
                            AppResources.alert, AppResources.plotFinalizeBack,
                            AppResources.yes, AppResources.no))
                    {
                        await Navigation.PopAsync();
                    }
                });
            }
            else
            {
                Navigation.PopAsync();
            }

            this.final = DateTime.Now;
            var result = this.final - this.tempoInicial;
            var tempoDecorrido = result.TotalSeconds;
            try
            {
                App.Respondendo.PARCELA.QTD_TEMPO_COLETA = App.Respondendo.PARCELA.QTD_TEMPO_COLETA + tempoDecorrido;
                App.Database.UpdateTable<SPP_MEDICOES_PARCELAS>(App.Respondendo.PARCELA);
            }
            catch (Exception ex)
            {
                DisplayAlert(AppResources.error, ex.Message, AppResources.ok);
            }
            tempoInicial = DateTime.Now;

            return true;
        }

        protected override void OnDisappearing()
        {

            Current = null;
        }


        /// <summary>
        /// Counts device files whose path contains the gallery key followed by an optional '_', an
        /// optional single digit and ".jpg", in any case. Example with key K: "K.jpg", "K_2.jpg"
        /// and "K3.JPG" match; "K_12.jpg" does not.
        /// </summary>
        public int QuantidadeParcela()
        {
            int cntImg = 0;
            var dependenciaPlataforma = DependencyService.Get<iDevice>();
            Regex reg = new Regex((App.Respondendo.MEDICAO.ID_PROJETO + App.Respondendo.MEDICAO.CD_TALHAO + App.Respondendo.PARCELA.NRO_PARCELA + App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO.ToString()).Replace(".", "") + @"(_)?(\d)?\.jpg", RegexOptions.IgnoreCase);
            foreach (ArquivoFoto arquivo in dependenciaPlataforma.GetFiles().Where(x=>reg.IsMatch(x.Caminho)))
            {
                cntImg++;
            }

            return cntImg;
        }


        /// <summary>
        /// Button text is "id-name" without spaces, the format salvarResposta and carregaValor
        /// parse. Every button shares BtnNovo_Clicked.
        /// </summary>
        public Button CriaBotao(string id, string titulo)
        {
            Button btnNovo = new Button
            {
                Text = id + "-" + titulo,
                BackgroundColor = Color.FromHex("51657E"),
                BorderRadius = 5,
                TextColor = Color.White,
                FontSize = 15,
                HeightRequest = 90,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StyleId = "BotaoNovo"
            };
            btnNovo.Clicked += BtnNovo_Clicked;
            return btnNovo;
        }

        /// <summary>
        /// A pressed button saves its own id as the answer. On success the button grids are cleared
        /// and the next item is shown.
        /// </summary>
        private async void BtnNovo_Clicked(object sender, EventArgs e)
        {
            if (!botoesDesabilitados)
            {
                btVarProx.IsVisible = true;
            }
            if (await salvarResposta(vPOSICAO.Value, (Button)sender))
            {
                conteudoBotoes.Children.Clear();
                conteudoBotoesLayout.Children.Clear();
                System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
                timer.Start();
                fcResponderProximo(null, false, false);
                timer.Stop();
                var result = timer.Elapsed;
            }
        }

        /// <summary>
        /// Deletes the first row stored for this item at the given tree, section, row and shaft.
        /// Errors are ignored.
        /// </summary>
        private void DeletaResultado2(int CD_PLANTIO, int CD_MEDICAO, int CD_PARCELA, Int32 Arvore, Int32 Secao, Int32 Fila, Int32 Fuste, Int32 CD_ITENS_MEDICAO)
        {
            try
            {
                SPP_RESULTADOS2 resultadoVariavel = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_PLANTIO == CD_PLANTIO && a.CD_MEDICAO == CD_MEDICAO && a.CD_PARCELA == CD_PARCELA && a.NUM_ARVORE == Arvore && a.NUM_SECAO == Secao && a.NUM_FILA == Fila && a.NUM_FUSTE == Fuste && a.CD_ITENS_MEDICAO == CD_ITENS_MEDICAO).FirstOrDefault();

                if (resultadoVariavel != null)
                {
                    App.Database.Delete<SPP_RESULTADOS2>(resultadoVariavel.Id);
                }

            }
            catch { }
        }

        /// <summary>
        /// Writes five passes over every item, each a result with value 99 on the tree after the
        /// current one, plus a list group row. Example: 8 items give 40 of each. The list is then
        /// reloaded and the counts shown.
        /// </summary>
        private void createFakeData()
        {
            int intCountLista = lItens.Count();
            SPP_OBJETIVOS_MEDICAO[] itensMedicao = lItens.ToArray();

            int contSalvos = 0;
            for (int i = 0; i < 5; i++)
            {
                for (int pos = 0; pos < intCountLista; pos++)
                {
                    SPP_OBJETIVOS_MEDICAO item = itensMedicao[pos];

                    SPP_RESULTADOS2 result = new SPP_RESULTADOS2();

                    //********** Relativo às POSIÇÕES NO GRID
                    result.posicaocoluna = pos;
                    result.VLR_VARIAVEL = 99;

                    //********* SALVA OS IDs para ligar ao plantio e a medicao
                    result.CD_PLANTIO = App.Respondendo.MEDICAO.CD_PLANTIO;
                    result.CD_MEDICAO = App.Respondendo.MEDICAO.CD_MEDICAO;
                    result.CD_MEDICAO_PLANTIO = App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO;
                    result.CD_ITENS_MEDICAO = item.CD_ITENS_MEDICAO;
                    result.CD_USUARIO = App.usuarioLogado.cdUsuario;
                    result.CD_PARCELA = App.Respondendo.PARCELA.CD_PARCELA;

                    result.ID_PROJETO = App.Respondendo.MEDICAO.ID_PROJETO;
                    result.ID_REGIAO = App.Respondendo.MEDICAO.ID_REGIAO;
                    result.CD_TALHAO = App.Respondendo.MEDICAO.CD_TALHAO;

                    result.NUM_ARVORE = App.Respondendo.Arvore + 1;
                    result.NUM_FILA = App.Respondendo.Fila;
                    result.NUM_FUSTE = App.Respondendo.Fuste;
                    result.NUM_SECAO = App.Respondendo.Secao;
                    result.CD_MEDICAO_PARCELA = App.Respondendo.PARCELA.CD_MEDICAO_PARCELA;

                    result.CORD_X = App.Respondendo.PARCELA.COORD_X;
                    result.CORD_Y = App.Respondendo.PARCELA.COORD_Y;

                    result.CD_NIVEL = item.CD_NIVEL;
                    result.DATA_MEDICAO = DateTime.Now;

                    result.CD_OPERACAO = App.Respondendo.CD_OPERACAO != null ? App.Respondendo.CD_OPERACAO.Value : 0;

                    result.CD_CHAVE = (int)item.CD_CHAVE;
                    result.nomeChave = item.NOM_CHAVE;
                    result.FLAG_ORIGEM_ITEM_MEDICAO = item.FLAG_ORIGEM_ITEM_MEDICAO;
                    result.CD_OBJETIVO_MEDICAO = item.CD_OBJETIVO_MEDICAO;
                    result.NRO_PARCELA = App.Respondendo.PARCELA.NRO_PARCELA;
                    result.CD_TAMANHO_PARCELA = App.Respondendo.CD_TAMANHO_PARCELA;
                    result.CD_OCORRENCIA = ocorrencia;
                    result.CD_FORNECEDOR = App.Respondendo.MEDICAO.CD_FORNECEDOR;
                    result.CD_UNIDADE_GESTAO = App.Respondendo.MEDICAO.CD_UNIDADE_GESTAO;

                    result.ManagementUnit = App.Respondendo.MEDICAO.CD_UNIDADE_GESTAO.ToString();
                    result.DATA_HORA_INICIO = getHoraInicio();

                    SPP_RESULTADOS_LIST_GROUP resultadoListagem = new SPP_RESULTADOS_LIST_GROUP();
                    resultadoListagem.NOMEITEMMEDICAO = result.nome_variavel;
                    resultadoListagem.CD_MEDICAO_PARCELA = result.CD_MEDICAO_PARCELA;
                    resultadoListagem.CD_MEDICAO_PLANTIO = result.CD_MEDICAO_PLANTIO;
                    resultadoListagem.CD_MEDICAO = result.CD_MEDICAO;
                    resultadoListagem.CD_PARCELA = result.CD_PARCELA;
                    resultadoListagem.NUM_ARVORE = result.NUM_ARVORE;
                    resultadoListagem.NUM_FILA = result.NUM_FILA;
                    resultadoListagem.NUM_FUSTE = result.NUM_FUSTE;
                    resultadoListagem.NUM_SECAO = result.NUM_SECAO;
                    resultadoListagem.CD_NIVEL = result.CD_NIVEL;
                    resultadoListagem.CD_PLANTIO = result.CD_PLANTIO;

                    App.Database.Save(result);
                    App.Database.Save(resultadoListagem);
                    contSalvos++;
                }
            }


            ResultadosPage.Listar(true);
            int countListaApres = ResultadosPage.retGrupo.Count();
            string msg = contSalvos.ToString() + " Registros Inseridos, Total de " + countListaApres.ToString() + " Registros";
            DisplayAlert(AppResources.dataSavedSuccess, msg, AppResources.ok);
        }

        /// <summary>
        /// List cell showing NOM_VARIAVEL in a single label.
        /// </summary>
        public class ItemListaCell : ViewCell
        {

            public ItemListaCell() : base()
            {

                // Add a label to display the name of the item.
                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.White
                };
                label.SetBinding(Label.TextProperty, "NOM_VARIAVEL");


                // Define the visual tree for the cell. 
                View = new StackLayout { Padding = new Thickness(0, 15), Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.StartAndExpand, BackgroundColor = Color.FromHex("b9beff"), Children = { label } };
            }
        }
    }


}
