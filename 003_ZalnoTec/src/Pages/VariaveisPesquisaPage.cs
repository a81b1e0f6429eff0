/*
 * Drives item-by-item data entry for a forest measurement. The page walks the ordered list lItens
 * of measurement items for the current objective and shows, for each item, one of three inputs: a
 * value entry, a picker with a code box, or a grid of attribute buttons. Each accepted answer is
 * stored as an SPP_RESULTADOS2 row. Position is shared state: vPOSICAO indexes lItens,
 * refreshPosicao records where each level first appears, and App.Respondendo holds the current
 * row, tree, stem, section, plot and measurement. Setting the binding context fills lItens and
 * calls refreshPosicao, which hands off to fcResponderProximo; the Next button, the attribute
 * buttons and the entries' Completed events call salvarResposta and then fcResponderProximo, while
 * the arrow buttons and D-pad keys only move the position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZalnoTec.Class;
using System.Diagnostics;
using Xamarin.Forms.Internals;
using System.Linq.Expressions;
using ZalnoTec.Model;
using ZalnoTec.BO;
using Plugin.Geolocator;
using Plugin.Media;
using ZalnoTec.Resx;
using System.Globalization;
using Plugin.Media.Abstractions;
using Acr.UserDialogs;
using ZalnoTec.Dependencias;
using System.Text.RegularExpressions;

namespace ZalnoTec.Pages
{
    /// <summary>
    /// Inherits setConteudo and eBusca from PagePadrao. Most fields below are shared between
    /// fcResponderProximo, which shows an item, and salvarResposta, which stores the answer for it,
    /// so the two must be read together.
    /// </summary>
    public class VariaveisPesquisaPage : PagePadrao
    {
        /// <summary>
        /// Holds the full description of the item on screen. fcResponderProximo replaces it with
        /// DCR_CHAVE, and tapping the description label shows it.
        /// </summary>
        private string descricaoTexto = AppResources.descricao;
        private VariaveisPageBO variaveisPageBO;
        private ResultadosPageBO resultadosPageBO;
        /// <summary>
        /// The SPP_MEDICOES bound to the page, or the one looked up from a bound result row. Its
        /// CD_PLANTIO and CD_OBJETIVO_MEDICAO scope several result queries.
        /// </summary>
        private SPP_MEDICOES objetivo;
        private DateTime inicial;
        private ResultadosPage gridsPage;
        private Label lbNroParcela;
        private Label lbArvore;
        private Label lbFuste;
        private Label lbSecao;
        private Label lbUnidade;
        private Label lbDescricaoVar;
        private Label lbTalhao;
        private Label lbParcela;
        private Label lbUltimoValor;
        private Label lbArvorePrincipal;
        private Label lbSequencia;
        /// <summary>
        /// Static so that the static reloadListaMedicoes can switch its icon. Each new page
        /// instance replaces it in the constructor.
        /// </summary>
        private static ToolbarItem btnAltura;
        private Button btnCima;
        private Button btnBaixo;
        private Button btnDireita;
        private Button btnEsquerda;
        private Button btVarProx;
        private Button btVarAnt;
        private Button btnConfigurarArea;
        private StackLayout stFilaArvoreFuste;
        private StackLayout stNroParcela;
        private StackLayout stArvore;
        private StackLayout stFuste;
        private StackLayout stSecao;
        private StackLayout conteudo;
        private StackLayout conteudoBotoesLayout;
        private StackLayout conteudoGeral;
        private StackLayout conteudoGrids;
        private Grid conteudoBotoes;
        private Grid gBotoes;
        public ToolbarItem btnFoto;
        public ToolbarItem btnInformacao;
        public ToolbarItem btnCalculoArea;
        public ToolbarItem btnVisualizar;
        public ToolbarItem desabilitar;
        /// <summary>
        /// Static ordered list of items answered on this page. vPOSICAO and the level anchors are
        /// indexes into it, so rebuilding it changes which item an index points at.
        /// </summary>
        private static List<SPP_OBJETIVOS_MEDICAO> lItens;
        private DateTime tempoInicial;
        private DateTime final;
        /// <summary>
        /// CD_MEDICAO_PARCELA of the plot being collected. RemoveBotoes uses it to read the plot's
        /// finalization and remeasure flags.
        /// </summary>
        private int salvaId;
        private int ID_ITEM_MEDICAO_CUB_ALT_TOTAL;
        private int ID_ITEM_MEDICAO_CUB_SEC_ALT;
        /// <summary>
        /// Counts answers saved since the tree last changed. salvarResposta resets it to 0 when the
        /// tree number differs from arvoreAnterior.
        /// </summary>
        private int pulaLinha;
        private int carregaGrid;
        /// <summary>
        /// The current plot row. Its FLAG_FINALIZADO decides whether back navigation asks for
        /// confirmation, and its AREA_PARCELA feeds the dominant-count label.
        /// </summary>
        private SPP_MEDICOES_PARCELAS status;
        /// <summary>
        /// Total tree height entered for the tree in a cubage measurement, taken from the item
        /// flagged FLAG_CUB_ALT_TOTAL. The section heights are checked against it.
        /// </summary>
        private double ALTURA_CUB_MAX;
        /// <summary>
        /// Highest section height entered so far for the tree. When it reaches ALTURA_CUB_MAX, the
        /// end of the item list moves on to the next tree instead of the next section.
        /// </summary>
        private double ALTURA_CUB_ATUAL;
        private ToolbarItem btnRedeNeural;
        private ToolbarItem btnFinalizar;
        private ToolbarItem btnValidar;
        private ToolbarItem btnDescricao;
        /// <summary>
        /// Occurrence code stored in CD_OCORRENCIA. It is 0 by default and 5 when a value inside a
        /// warning band was confirmed by the user.
        /// </summary>
        private int ocorrencia;
        private int posicaoColuna;
        private int heightLabel;
        /// <summary>
        /// First items in lItens flagged as total height and as section height. fcResponderProximo
        /// reloads the stored heights for the current tree from these items.
        /// </summary>
        private SPP_OBJETIVOS_MEDICAO ITEM_ALTURA_TOTAL;
        private SPP_OBJETIVOS_MEDICAO ITEM_ALTURA_PARCIAL;
        /// <summary>
        /// Both flags are true only while BtVarProx_Clicked or BtVarAnt_Clicked is running.
        /// salvarResposta and fcResponderProximo change their behaviour while either is set.
        /// </summary>
        private bool flagNext;
        private bool flagPrevious;
        /// <summary>
        /// Set by PulaVariavel from attribute-driven intensity rows. Together with a stand-level
        /// anchor, it makes the end of the list offer to finalize the measurement.
        /// </summary>
        private bool fimMedicao;
        private SPP_ITENS_MED_INTENSIDADE intensidade;
        /// <summary>
        /// Divisor applied to the plot area to get the number shown on the dominant-trees toolbar
        /// item. It is 100 when no item has a height-type intensity row.
        /// </summary>
        private decimal ValorFator;
        /// <summary>
        /// Items of the objective that have no row in SPP_FORMA_TAMANHO, read once by raw SQL in
        /// the constructor.
        /// </summary>
        private List<SPP_OBJETIVOS_MEDICAO> QtdresultadoExibidos;
        private bool botoesDesabilitados;
        private StackLayout layoutTexto;
        private StackLayout layoutLista;
        /// <summary>
        /// The item currently shown or being saved. salvarResposta overwrites it with the item at
        /// the position it is given.
        /// </summary>
        private SPP_OBJETIVOS_MEDICAO item;
        /// <summary>
        /// Index in lItens of the item on screen. Null or -1 means the next fcResponderProximo call
        /// starts at index 0, because that method adds 1 before use.
        /// </summary>
        private int? vPOSICAO;
        /// <summary>
        /// First index in lItens of items at each NIVEL (3 stand, 2 plot, row, 1 tree, 4 stem, 0
        /// section), filled by refreshPosicao. A null anchor means that level has no items. When
        /// the position runs past the end of the list, it jumps back to one of these anchors.
        /// </summary>
        private int? vPosicaoTalhao;
        private int? vPosicaoFila;
        private int? vPosicaoParcela;
        private int? vPosicaoArvore;
        private int? vPosicaoFuste;
        private int? vPosicaoSecao;
        /// <summary>
        /// Position saved by BtVarAnt_Clicked before stepping back, so that it can be restored if
        /// the step goes before the start.
        /// </summary>
        private int? vPosicaoBack;
        /// <summary>
        /// Counters incremented each time the list wraps to a new row, tree, stem or section.
        /// </summary>
        private int vObjFila;
        private int vObjArvore;
        private int vObjFuste;
        private int vObjSecao;
        /// <summary>
        /// True when the last chosen group attribute has FLAG_FUSTE "S". The next wrap then moves
        /// to another stem of the same tree instead of the next tree.
        /// </summary>
        private bool BIFURCADA;
        /// <summary>
        /// When DOMINANTES is true and the array is not empty, tree navigation cycles through these
        /// (Fila, Arvore, Fuste) tuples instead of counting trees up and down.
        /// </summary>
        public static bool DOMINANTES;
        public static Tuple<int, int, int>[] ARRARVORESDOMINANTES;
        private int _NIVELATUAL;
        private int indexProxPergunta;
        private int indexAntPergunta;
        /// <summary>
        /// Set by PulaVariavel when any intensity row of the shown item is mandatory, and reset
        /// before each item. salvarResposta then refuses an empty answer.
        /// </summary>
        private bool _PERGUNTAOBRIGATORIA;

        /// <summary>
        /// Set in OnAppearing and cleared in OnDisappearing, so it refers to the visible instance
        /// only.
        /// </summary>
        public static VariaveisPesquisaPage Current { get; set; }

        /// <summary>
        /// Called by other pages and by OnAppearing. Sets dominant mode and, for non-cubage
        /// measurements, rebuilds lItens with or without the height items according to
        /// manterAlturas. Cubage measurements keep their list and height state untouched.
        /// </summary>
        public static void reloadListaMedicoes(bool dominante = false, Tuple<int, int, int>[] listaDominantes = null, bool manterAlturas = true)
        {

            VariaveisPesquisaPage.DOMINANTES = dominante;
            if (dominante && listaDominantes != null)
            {
                VariaveisPesquisaPage.ARRARVORESDOMINANTES = listaDominantes;
                // Positions the collector on the last dominant tree. With a list (1,2,1),(1,5,1),
                // the position becomes row 1, tree 5, stem 1, and the next responderProxArvore
                // wraps to the first entry, (1,2,1).
                App.Respondendo.Fila = VariaveisPesquisaPage.ARRARVORESDOMINANTES.LastOrDefault().Item1;
                App.Respondendo.Arvore = VariaveisPesquisaPage.ARRARVORESDOMINANTES.LastOrDefault().Item2;
                App.Respondendo.Fuste = VariaveisPesquisaPage.ARRARVORESDOMINANTES.LastOrDefault().Item3;
            }

            if (App.Respondendo.MEDICAO.FLAG_CUBAGEM != "S")
            {
                // TIPO_ALTURA records whether height items are part of the list. The default
                // manterAlturas true keeps them; false keeps only items whose FLAG_ALTURA is "N".
                App.Respondendo.TIPO_ALTURA = manterAlturas;
                btnAltura.Icon = manterAlturas ? "btnalturaon.png" : "btnaltura.png";
                if (App.Respondendo.TIPO_ALTURA) {
                    lItens = App.Database.Get<SPP_OBJETIVOS_MEDICAO>().Where(a => a.CD_OBJETIVO_MEDICAO == App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO).OrderBy(a => a.NUM_ITEM_MEDICAO_SEQ).OrderByDescending(a => a.CD_NIVEL).ToList<SPP_OBJETIVOS_MEDICAO>();
                } else {
                    lItens = App.Database.Get<SPP_OBJETIVOS_MEDICAO>().Where(a => a.CD_OBJETIVO_MEDICAO == App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO && a.FLAG_ALTURA == "N").OrderBy(a => a.NUM_ITEM_MEDICAO_SEQ).OrderByDescending(a => a.CD_NIVEL).ToList<SPP_OBJETIVOS_MEDICAO>();
                }
                }
        }

        /// <summary>
        /// Two kinds of binding context are handled. An SPP_MEDICOES starts a collection at the
        /// first item. An SPP_RESULTADOS2 reopens the tree of that saved row. Any exception,
        /// including a missing measurement row, ends in an error alert.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
                if (BindingContext.GetType() == typeof(SPP_MEDICOES))
                {
                    // This list is sorted on NIVEL, while reloadListaMedicoes and the height
                    // toggle sort on CD_NIVEL.
                    lItens = App.Database.Get<SPP_OBJETIVOS_MEDICAO>().Where(a => a.CD_OBJETIVO_MEDICAO == App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO).OrderBy(a => a.NUM_ITEM_MEDICAO_SEQ).OrderByDescending(a => a.NIVEL).ToList<SPP_OBJETIVOS_MEDICAO>();
                    this.objetivo = (SPP_MEDICOES)BindingContext;
                    Title = objetivo != null ? App.Respondendo.PARCELA.LINHA1 : "";
                    // Records the level anchors and, because prox defaults to true, shows the item
                    // at index 0.
                    refreshPosicao();
                }

                else if (BindingContext.GetType() == typeof(SPP_RESULTADOS2))
                {
                    // Starts the last-value label and the saved-answer counter fresh for the
                    // reopened row.
                    this.lbUltimoValor.Text = "";
                    this.pulaLinha = 0;
                    lItens = App.Database.Get<SPP_OBJETIVOS_MEDICAO>().Where(a => a.CD_OBJETIVO_MEDICAO == App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO).OrderBy(a => a.NUM_ITEM_MEDICAO_SEQ).OrderByDescending(a => a.NIVEL).ToList<SPP_OBJETIVOS_MEDICAO>();
                    SPP_RESULTADOS2 res = (SPP_RESULTADOS2)BindingContext;
                    // First throws when no SPP_MEDICOES has the row's CD_MEDICAO; the outer catch
                    // turns that into an alert.
                    objetivo = App.Database.Get<SPP_MEDICOES>().Where(a => a.CD_MEDICAO == res.CD_MEDICAO).First();
                    Title = objetivo != null ? objetivo.DCR_PROGRAM_MEDICAO : "";
                    // NUM_SECAO.Value throws for rows without a section number. The catch then
                    // sets only the row, tree and stem, so Secao keeps its previous value.
                    try
                    {
                        App.Respondendo.Arvore = res.NUM_ARVORE.Value;
                        App.Respondendo.Fuste = res.NUM_FUSTE.Value;
                        App.Respondendo.Fila = res.NUM_FILA.Value;
                        App.Respondendo.Secao = res.NUM_SECAO.Value;
                    }
                    catch
                    {
                        App.Respondendo.Arvore = res.NUM_ARVORE.Value;
                        App.Respondendo.Fuste = res.NUM_FUSTE.Value;
                        App.Respondendo.Fila = res.NUM_FILA.Value;
                    }

                    // refreshPosicao already shows index 0 through fcResponderProximo. The
                    // position is then overwritten and fcResponderProximo is called again to land
                    // on the reopened level.
                    refreshPosicao();
                    if (App.Respondendo.MEDICAO.FLAG_CUBAGEM == "S")
                    {
                        // Each value is one below the target because fcResponderProximo adds 1.
                        // With vPosicaoSecao 5 and section 2, vPOSICAO becomes 4 and index 5 is
                        // shown; in section 1 the tree anchor is used instead.
                        this.vPOSICAO = App.Respondendo.Secao != 1 ? this.vPosicaoSecao - 1 : this.vPosicaoArvore - 1;
                    }
                    else
                    {
                        this.vPOSICAO = this.vPosicaoArvore - 1;
                    }
                    fcResponderProximo(null, true);
                }

                // Non-cubage measurements drop every item whose FLAG_ALTURA is not "N" from the
                // list built above.
                if (App.Respondendo.MEDICAO.FLAG_CUBAGEM == "N")
                {
                    lItens = lItens.Where(a => a.FLAG_ALTURA == "N").ToList<SPP_OBJETIVOS_MEDICAO>();
                }

                // Only the first item carrying each cubage height flag is kept; later flagged
                // items are ignored for the height reload.
                if (lItens.Any(a => a.FLAG_CUB_ALT_TOTAL == "S"))
                {
                    ITEM_ALTURA_TOTAL = lItens.First(a => a.FLAG_CUB_ALT_TOTAL == "S");
                }

                if (lItens.Any(a => a.FLAG_CUB_SEC_ALT == "S"))
                {
                    ITEM_ALTURA_PARCIAL = lItens.First(a => a.FLAG_CUB_SEC_ALT == "S");
                }

                // Plot and stand headers. fcResponderProximo decides which of them is visible for
                // each item level.
                this.lbParcela.Text = App.Respondendo.PARCELA.LINHA1;
                this.lbTalhao.Text = App.Respondendo.MEDICAO.LINHATALHAO;
            }
            catch (Exception e)
            {
                // Not awaited, so the alert is shown while the handler returns.
                this.DisplayAlert("Erro", e.Message, AppResources.ok);
            }
        }

        /// <summary>
        /// Tree number at the last save. When the tree changes, salvarResposta clears the
        /// last-value label.
        /// </summary>
        private int arvoreAnterior = 1;
        private string textoGrid = AppResources.viewAll;

        /// <summary>
        /// Code box next to the picker. Typing a code selects the picker entry that starts with it,
        /// and choosing an entry writes its code here.
        /// </summary>
        private DratevikEntry eRespostaLista = new DratevikEntry
        {
            WidthRequest = 60,
            Keyboard = Keyboard.Numeric,
            FontSize = 30
        };
        /// <summary>
        /// Filled by fcResponderProximo with entries of the form "ID_COLETOR - NOM_GRUPO_ATRIBUTO".
        /// Its selection handler and the code box rely on that format.
        /// </summary>
        private Picker pkListaValores = new Picker
        {
            Title = "",
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand
        };
        /// <summary>
        /// Entry for value items. Its text is parsed with the device culture in salvarResposta, and
        /// read into TXT_VARIAVEL when it is not numeric.
        /// </summary>
        private DratevikEntry eRespostaVariavelTexto = new DratevikEntry
        {
            Keyboard = Keyboard.Numeric,
            FontSize = 30
        };
        
        /// <summary>
        /// All group attributes, read once when the page is built. Button and code answers are
        /// resolved against this list by ID_COLETOR and group key.
        /// </summary>
        private List<SPP_GRUPOS_ATRIBUTOS> lsAtributos = App.Database.Get<SPP_GRUPOS_ATRIBUTOS>().ToList<SPP_GRUPOS_ATRIBUTOS>();

        /// <summary>
        /// nivelImagem is only passed on to the photo gallery modal. criaLayout has to run before
        /// the layout blocks below, because they place the controls it creates.
        /// </summary>
        public VariaveisPesquisaPage(bool nivelImagem = false)
        {
            this.variaveisPageBO = new VariaveisPageBO();
            this.resultadosPageBO = new ResultadosPageBO();

            // Selects the objective's items that have no SPP_FORMA_TAMANHO row keyed by their
            // CD_CHAVE. string.Format inserts the objective code into the text.
            var sql = "select * from SPP_OBJETIVOS_MEDICAO a where a.CD_OBJETIVO_MEDICAO={0} and" +
                "                                NOT EXISTS(select NULL from SPP_FORMA_TAMANHO b where b.CD_VARIAVEL==a.CD_CHAVE)";
            sql = string.Format(sql, App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO);
            this.QtdresultadoExibidos = App.Database.ExecuteEscalar<SPP_OBJETIVOS_MEDICAO>(sql);
            // tempoInicial marks the start of timed collection. OnBackButtonPressed and
            // ClickaFinalizar add the seconds elapsed since then to the plot.
            inicial = DateTime.Now;
            salvaId = App.Respondendo.PARCELA.CD_MEDICAO_PARCELA;
            status = App.Respondendo.PARCELA;
            tempoInicial = inicial;

            Title = "";
            pkListaValores.SelectedIndexChanged += PkListaValores_SelectedIndexChanged;
            BackgroundColor = Color.White;

            // The tree number doubles as a 1-based plot index: fcResponderProximo later reads
            // PARCELA back as listaMedicoesParcelas[Arvore - 1]. A plot third in the list gives
            // Arvore 3, and a plot not found gives 0.
            App.Respondendo.Arvore = App.Respondendo.listaMedicoesParcelas.IndexOf(App.Respondendo.PARCELA) + 1;
            App.Respondendo.Fuste = 1;
            App.Respondendo.Fila = 1;
            App.Respondendo.Secao = 1;
            heightLabel = 40;

            criaLayout();

            // Typing a code in the box selects the matching picker entry as the user types.
            eRespostaLista.TextChanged += ERespostaLista_TextChanged;

            // Pressing the keyboard's completion key saves the answer at the current position and
            // shows the next item if the save was accepted.
            eRespostaVariavelTexto.Completed += async (object sender, EventArgs e) => 
            {
                if (await this.salvarResposta(this.vPOSICAO.Value, null))
                {
                    this.fcResponderProximo(null, true);
                }
            };

            eRespostaLista.Completed += async (object sender, EventArgs e) =>
            {
                if (await this.salvarResposta(this.vPOSICAO.Value, null))
                {
                    this.fcResponderProximo(null, true);
                }
            };

            // The toolbar is rebuilt from scratch, and the order of the Add calls below sets the
            // order of the items.
            base.ToolbarItems.Clear();
            var btnProximaSecao = new ToolbarItem(AppResources.resultados, "btnrelatorio.png", async () =>
		  	 {
                // App.pageModal is set before each modal opens so the modal can reach this page.
                App.pageModal = this;
				await Navigation.PushModalAsync(new ArvoresInformacaoModal());
		  	 },
                ToolbarItemOrder.Default);

            base.ToolbarItems.Add(btnProximaSecao);

            var parcela = App.Respondendo.PARCELA;
            // The button text shows the plot area. The action is empty because the Clicked handler
            // attached below does the work.
            this.btnCalculoArea = new ToolbarItem(AppResources.calculateArea + "(" + parcela.AREA_PARCELA.ToString()+ ")", null, () =>
            {
            }, ToolbarItemOrder.Secondary);
            base.ToolbarItems.Add(btnCalculoArea);
            this.btnCalculoArea.Clicked += BtnCalculoArea_Clicked;

            this.btnValidar = new ToolbarItem(AppResources.validate, null, () =>
            {
                // Validation is delegated to the ResultadosPage instance created later in the
                // constructor. The item can only be tapped after that instance exists.
                gridsPage.BtnValidar_Clicked(null, null);
            }, ToolbarItemOrder.Secondary);
            base.ToolbarItems.Add(btnValidar);

			// Not added here. salvarResposta and OnAppearing add it once the plot has at least one
			// stored result.
			this.btnDescricao = new ToolbarItem(AppResources.note, null, async () =>
			  {
				  await Navigation.PushModalAsync(new EditorTextoModal());
			  }, ToolbarItemOrder.Secondary);

			this.btnFinalizar = new ToolbarItem(AppResources.finalize, null, () =>
			 {
				 gridsPage.BtnFinalizar_Clicked(null, null, this);
			 }, ToolbarItemOrder.Secondary);
            base.ToolbarItems.Add(btnFinalizar);

			// Shows or hides the six navigation buttons together, using the left arrow's
			// visibility as the current state. botoesDesabilitados keeps them hidden across item
			// changes and also sends new list rows to the bottom instead of the top.
			desabilitar = new ToolbarItem(AppResources.disableEnableControls, null, () =>
			 {
				 if (!btnEsquerda.IsVisible)
				 {
					 this.btnCima.IsVisible = true;
					 this.btnBaixo.IsVisible = true;
					 this.btnDireita.IsVisible = true;
					 this.btnEsquerda.IsVisible = true;
					 this.btVarProx.IsVisible = true;
					 this.btVarAnt.IsVisible = true;

					 botoesDesabilitados = false;
				 }
				 else
				 {
					 this.btnCima.IsVisible = false;
					 this.btnBaixo.IsVisible = false;
					 this.btnDireita.IsVisible = false;
					 this.btnEsquerda.IsVisible = false;
					 this.btVarProx.IsVisible = false;
					 this.btVarAnt.IsVisible = false;

					 botoesDesabilitados = true;
				 }

			 }, ToolbarItemOrder.Secondary);
			base.ToolbarItems.Add(desabilitar);

			// The text flips between the neural-network label and "view all" only when the
			// ResultadosPage handler returns true. The handler receives the current text, so that
			// text selects the mode.
			this.btnRedeNeural = new ToolbarItem(AppResources.neuralNetwork, null, () =>
			 {
                try
                {
                    if (this.gridsPage.BtnNeural_Clicked(null, null, this.btnRedeNeural.Text))
                    {
                        this.btnRedeNeural.Text = this.btnRedeNeural.Text == AppResources.viewAll ? AppResources.neuralNetwork : AppResources.viewAll;
                    }
                }
                catch (Exception e)
                {
                    this.DisplayAlert(AppResources.alert, e.Message, AppResources.ok);
                }
            }, ToolbarItemOrder.Secondary);
			base.ToolbarItems.Add(btnRedeNeural);

			// Takes the VLR_FATOR of the first height-type ("H") intensity row found among the
			// objective's items. The loop stops at the first match.
			foreach (var aux in App.Database.Get<SPP_OBJETIVOS_MEDICAO>().Where(a => a.CD_OBJETIVO_MEDICAO == App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO))
			{
				intensidade = App.Database.Get<SPP_ITENS_MED_INTENSIDADE>().Where(a => a.FLAG_TIPO == "H" && a.CD_ITENS_MEDICAO == aux.CD_ITENS_MEDICAO).FirstOrDefault();
				if (intensidade != null)
				{
					break;
				}
			}

			if (intensidade == null)
			{
				this.ValorFator = 100;
			}
			else
			{
				this.ValorFator = intensidade.VLR_FATOR;
			}

            // Count shown on the dominant toolbar item. With an area of 400 and a factor of 100 it
            // shows "(4)"; Convert.ToInt16 rounds a decimal to the nearest integer, with halves
            // going to the even one.
            this.btnVisualizar = new ToolbarItem(AppResources.viewDominant + "(" + Convert.ToInt16(status.AREA_PARCELA / this.ValorFator).ToString() + ")", null, () =>
            {
            }, ToolbarItemOrder.Secondary);

            this.btnVisualizar.Clicked += BtnVisualizar_Clicked;
            base.ToolbarItems.Add(btnVisualizar);

            // Runs after the conditional items are added so it can take away those that do not
            // apply. The height, information and photo items are added afterwards and are not
            // affected.
            this.RemoveBotoes();

            // In cubage this opens the height chart. Otherwise it switches height items on and off
            // in lItens.
            btnAltura = new ToolbarItem(AppResources.altura, "btnaltura.png", () =>
            {

            }, ToolbarItemOrder.Default);
            btnAltura.Clicked += BtnAltura_Clicked;
            base.ToolbarItems.Add(btnAltura);

			this.btnInformacao = new ToolbarItem("Norbebex", "btnInformation.png", async () =>
			{
				App.pageModal = this;
				await Navigation.PushModalAsync(new PlantioInformacaoModal());
			}, ToolbarItemOrder.Default);
			base.ToolbarItems.Add(btnInformacao);

			// Photos already on the device for this plot. With none, the camera icon carries an
			// exclamation mark so the user notices.
			int CONT = this.QuantidadeParcela();
			this.btnFoto = new ToolbarItem("Norbebex", "btnTakePhoto.png", async () =>
			{
				App.pageModal = this;
                if (!nivelImagem)
                {
                    // The gallery key is built from ID_PROJETO, CD_TALHAO, NRO_PARCELA and
                    // CD_MEDICAO_PLANTIO with dots removed. QuantidadeParcela matches files
                    // against the same key.
                    await Navigation.PushModalAsync(new GaleriaModalFoto(string.Concat(new object[]
                        {
                        App.Respondendo.MEDICAO.ID_PROJETO + App.Respondendo.MEDICAO.CD_TALHAO + App.Respondendo.PARCELA.NRO_PARCELA + App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO
                    }).Replace(".", ""), false));
                }
                else
                {
                    await Navigation.PushModalAsync(new GaleriaModalFoto(string.Concat(new object[]
                        {
                        App.Respondendo.MEDICAO.ID_PROJETO + App.Respondendo.MEDICAO.CD_TALHAO + App.Respondendo.PARCELA.NRO_PARCELA + App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO
                    }).Replace(".", ""), true));
                }
			}, ToolbarItemOrder.Default);
			this.btnFoto.Icon = CONT != 0 ? "btnTakePhoto.png" : "btnTakePhotoExclamtion.png";
			base.ToolbarItems.Add(btnFoto);

			eRespostaVariavelTexto.Placeholder = AppResources.enterValue;
            eRespostaVariavelTexto.HorizontalOptions = LayoutOptions.FillAndExpand;

            // Row holding the previous and next buttons, placed in columns 0 and 1.
            gBotoes = new Grid();

            gBotoes.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1,GridUnitType.Auto)
            });

            gBotoes.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            gBotoes.Children.Add(btVarAnt, 0, 0);
            gBotoes.Children.Add(btVarProx, 1, 0);

            // Arrow buttons left to right: previous tree, previous row, next row, next tree.
            var direcionalLayout = new Grid();

            direcionalLayout.Children.Add(this.btnEsquerda, 0, 0);
            direcionalLayout.Children.Add(this.btnBaixo, 1, 0);
            direcionalLayout.Children.Add(this.btnCima, 2, 0);
            direcionalLayout.Children.Add(this.btnDireita, 3, 0);

            this.stNroParcela = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    new Label
                    {
                        FontSize = 24,
                        FontAttributes = FontAttributes.Bold,
                        BackgroundColor = Color.Transparent,
                        HorizontalTextAlignment = TextAlignment.Center,
                        TextColor = Color.Black,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Start,
                        Text = AppResources.parcela
                    },
                    this.lbNroParcela
                }
            };
            // Header of the tree box. fcResponderProximo resets it to "Seq." on tree-level items.
            this.lbArvorePrincipal = new Label
            {
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Text = "Seq."
            };

            this.stArvore = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    this.lbArvorePrincipal,
                    this.lbArvore
                }
            };
            this.stFuste = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    new Label
                    {
                         FontSize = 24,
                         FontAttributes = FontAttributes.Bold,
                         BackgroundColor = Color.Transparent,
                         HorizontalTextAlignment = TextAlignment.Center,
                         TextColor = Color.Black,
                         HorizontalOptions = LayoutOptions.FillAndExpand,
                         VerticalOptions = LayoutOptions.Start,
                         Text = AppResources.shaft
                    },
                    this.lbFuste
                }
            };

            this.stSecao = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    new Label
                    {
                        FontSize = 24,
                        FontAttributes = FontAttributes.Bold,
                        BackgroundColor = Color.Transparent,
                        HorizontalTextAlignment = TextAlignment.Center,
                        TextColor = Color.Black,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Start,
                        Text = AppResources.section
                    },
                    this.lbSecao
                }
            };

            // The section box stays hidden until a section-level item is shown.
            this.stSecao.IsVisible = false;

            // Position row. fcResponderProximo highlights the box for the level being answered by
            // changing background colours.
            this.stFilaArvoreFuste = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { this.stNroParcela, this.stArvore, this.stFuste, this.stSecao },
                Spacing = 0
            };

            this.conteudoBotoes = new Grid()
            {
                Padding = 2
            };

            this.conteudoBotoesLayout = new StackLayout() {
                Padding = 2
            };

            conteudoBotoes.RowSpacing = 2;
            // Top block: stand and plot headers, position row, item description, value or list
            // input, and the previous/next row.
            this.conteudo = new StackLayout
                {
                    IsClippedToBounds = true,
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    Padding = 2,
                    Spacing = 0,
                    Children = {
                    this.lbTalhao,
                    this.lbParcela,
                    this.stFilaArvoreFuste,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding = 5,
                        Children =
                        {
                            new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Spacing = 0,
                                Children =
                                {
                                    this.lbDescricaoVar
                                }
                            },
                            this.layoutTexto,
                            this.layoutLista,
                            new BoxView {HeightRequest = 2},
                            this.gBotoes
                        }
                    }
                }
                };

            this.conteudoGrids = new StackLayout
            {
                IsClippedToBounds = true,
                MinimumHeightRequest = 100,
                Padding = 2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Children = { direcionalLayout }
            };

            // Scrolls the attribute buttons that fcResponderProximo adds for button-type items.
            var scrollView = new ScrollView
            {
                IsClippedToBounds = true,
                VerticalOptions = LayoutOptions.End,
                MinimumHeightRequest = 200,
                Content = this.conteudoBotoesLayout
            };

            var scrollView2 = new ScrollView
            {
                IsClippedToBounds = true,
                VerticalOptions = LayoutOptions.Center,
                Content = this.lbUltimoValor
            };

            // This instance receives the finalize, validate, dominant and neural actions. The
            // static Listar fills the static ResultadosPage.listaItens, which is placed inside
            // this page and shares its rows with ResultadosPage.retGrupo.
            this.gridsPage = new ResultadosPage();

            ResultadosPage.Listar(true);

            this.conteudoGeral = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    this.conteudo,
                    scrollView,
                    ResultadosPage.listaItens,
                    this.conteudoGrids
                }
            };

            // Ends as null, so the first fcResponderProximo call starts at index 0.
            this.vPOSICAO = 0;
            this.vPOSICAO = null;
            this.setConteudo(Title, conteudoGeral);

            // Hides the search box and the level headers; fcResponderProximo turns on the headers
            // that match each item's NIVEL.
            this.eBusca.IsVisible = false;
            this.lbTalhao.IsVisible = false;
            this.lbParcela.IsVisible = false;
            this.stFilaArvoreFuste.IsVisible = false;
        }

        /// <summary>
        /// In cubage, clears the focus of the value entry and opens the height chart without
        /// awaiting it. Otherwise it flips TIPO_ALTURA, updates the icon and rebuilds lItens. The
        /// item on screen and the level anchors are not recomputed; the next fcResponderProximo
        /// simply reads the new list.
        /// </summary>
        private void BtnAltura_Clicked(object sender, EventArgs e)
        {
            if (App.Respondendo.MEDICAO.FLAG_CUBAGEM == "S")
            {
                eRespostaVariavelTexto.Unfocus();
                this.Navigation.PushModalAsync(new GraficoAlturaModal());
            }
            else {
                App.Respondendo.TIPO_ALTURA = App.Respondendo.TIPO_ALTURA ? false : true;
                btnAltura.Icon = App.Respondendo.TIPO_ALTURA ? "btnalturaon.png" : "btnaltura.png";

                if (App.Respondendo.TIPO_ALTURA) {
                    lItens = App.Database.Get<SPP_OBJETIVOS_MEDICAO>().Where(a => a.CD_OBJETIVO_MEDICAO == App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO).OrderBy(a => a.NUM_ITEM_MEDICAO_SEQ).OrderByDescending(a => a.CD_NIVEL).ToList<SPP_OBJETIVOS_MEDICAO>();
                } else {
                    lItens = App.Database.Get<SPP_OBJETIVOS_MEDICAO>().Where(a => a.CD_OBJETIVO_MEDICAO == App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO && a.FLAG_ALTURA == "N").OrderBy(a => a.NUM_ITEM_MEDICAO_SEQ).OrderByDescending(a => a.CD_NIVEL).ToList<SPP_OBJETIVOS_MEDICAO>();
                }
                }
            }

        /// <summary>
        /// Maps the Android D-pad key names to the same handlers as the on-screen arrows. Every
        /// other key is ignored.
        /// </summary>
        public void botaoFisico(Android.Views.Keycode keycode)
        {
            switch (keycode.ToString())
            {
                case "DpadUp":
                    this.BtnCima_Clicked(null, null);
                    break;
                case "DpadLeft":
                    this.BtnEsquerda_Clicked(null, null);
                    break;
                case "DpadDown":
                    this.BtnBaixo_Clicked(null, null);
                    break;
                case "DpadRight":
                    this.BtnDireita_Clicked(null, null);
                    break;
            }
            }
        
        /// <summary>
        /// In quality mode the neural, dominant and area items are always removed. Otherwise the
        /// intensity rows of the objective's items decide: "N" shows neural and hides dominant, "H"
        /// does the reverse, and the last match in loop order wins. With no match, both are
        /// removed. Plot flags then remove more items.
        /// </summary>
        private void RemoveBotoes()
        {
            if (Constantes.MODOAPP == Constantes.MODO_QUALIDADE)
            {
                base.ToolbarItems.Remove(btnRedeNeural);
                base.ToolbarItems.Remove(btnVisualizar);
                base.ToolbarItems.Remove(btnCalculoArea);
            }
            else
            {
                // Every intensity row is compared with every item of the objective. parar only
                // records that at least one row matched.
                var itensIntensidade = App.Database.Get<SPP_ITENS_MED_INTENSIDADE>();
                var itens = App.Database.Get<SPP_OBJETIVOS_MEDICAO>().Where(a => a.CD_OBJETIVO_MEDICAO == App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO);
                var parar = 0;
                foreach (var item in itens)
                {
                    foreach (var itemIntensidade in itensIntensidade)
                    {
                        if (item.CD_ITENS_MEDICAO == itemIntensidade.CD_ITENS_MEDICAO)
                        {
                            if (itemIntensidade.FLAG_TIPO == "N")
                            {
                                base.ToolbarItems.Remove(btnVisualizar);
                                if(!base.ToolbarItems.Contains(btnRedeNeural))
                                {
                                    base.ToolbarItems.Add(btnRedeNeural);
                                }
                                parar = 1;
                            }
                            else if (itemIntensidade.FLAG_TIPO == "H")
                            {
                                parar = 1;
                                base.ToolbarItems.Remove(btnRedeNeural);
                                if(!base.ToolbarItems.Contains(btnVisualizar))
                                {
                                    base.ToolbarItems.Add(btnVisualizar);
                                }
                            }
                        }
                    }
                }
                if (parar == 0)
                {
                    base.ToolbarItems.Remove(btnRedeNeural);
                    base.ToolbarItems.Remove(btnVisualizar);
                }
            }

            // Read again from the database so the latest flags are used. A cubage remeasure hides
            // the area and both view items. A remeasured plot that already has an area hides the
            // area item. A finalized plot hides finalize and validate.
            var parcelaFinalizacao = App.Database.Get<SPP_MEDICOES_PARCELAS>().Where(a => a.CD_MEDICAO_PARCELA == this.salvaId).SingleOrDefault();
            if (parcelaFinalizacao.RemedicaoTipo == "Cubagem")
            {
                base.ToolbarItems.Remove(btnRedeNeural);
                base.ToolbarItems.Remove(btnVisualizar);
                base.ToolbarItems.Remove(btnCalculoArea);
            }
            else if (parcelaFinalizacao.AREA_PARCELA > 0 && parcelaFinalizacao.FLAG_REMEDICAO == "S")
            {
                base.ToolbarItems.Remove(btnCalculoArea);
            }
            if (parcelaFinalizacao.FLAG_FINALIZADO == "S")
            {
                base.ToolbarItems.Remove(btnFinalizar);
                base.ToolbarItems.Remove(btnValidar);
            }
        }

        /// <summary>
        /// Plots whose size type is "C" or "A" open the agrosilvopastoral configuration modal;
        /// every other type opens the plot-area modal.
        /// </summary>
        private async void BtnCalculoArea_Clicked(object sender, EventArgs e)
        {
            var parcela = App.Respondendo.PARCELA;
            if (parcela.FLAG_TIPO_TAMANHO == "C" || parcela.FLAG_TIPO_TAMANHO == "A")
            {
                await Navigation.PushModalAsync(new ConfigurarAgrosilPastorilModal());
            }
            else
            {
                await Navigation.PushModalAsync(new ConfigurarAreaParcela());
            }
            }

        /// <summary>
        /// The current text tells ResultadosPage which view to apply, and the text then flips. When
        /// it read "view all", it goes back to the dominant label with the count recomputed from
        /// the plot area and ValorFator.
        /// </summary>
        private void BtnVisualizar_Clicked(object sender, EventArgs e)
        {
            try
            {
                this.gridsPage.BtnDominante_Clicked(null, null, this.btnVisualizar.Text);

                this.gridsPage.Reload(this.btnVisualizar.Text);

                this.btnVisualizar.Text = this.btnVisualizar.Text == AppResources.viewAll ? AppResources.viewDominant+"(" + Convert.ToInt16(this.status.AREA_PARCELA / this.ValorFator).ToString() + ")" : AppResources.viewAll;
            }
            catch (Exception erro)
            {
                this.DisplayAlert(AppResources.aviso, erro.Message, AppResources.ok);
            }
        }

        /// <summary>
        /// Shows the full description of the item on screen, which the label may have cut to 20
        /// characters.
        /// </summary>
        private void OnLabelClicked()
        {
            this.DisplayAlert(AppResources.descricao, this.descricaoTexto, AppResources.ok);
        }

        private void retornaNavegacao()
        {
            NavigationPage.SetHasNavigationBar(this, true);
        }

        /// <summary>
        /// Copies the code part of the chosen entry into the code box: "12 - Name" gives "12". A
        /// negative index, meaning no selection, leaves the box alone.
        /// </summary>
        private void PkListaValores_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.pkListaValores.SelectedIndex >= 0)
            {
                this.eRespostaLista.Text = pkListaValores.Items[pkListaValores.SelectedIndex].Split('-')[0].Trim();
            }
        }

        /// <summary>
        /// Moves to the next tree without saving the current answer. The position is set one below
        /// the tree anchor because fcResponderProximo adds 1: an anchor of 3 gives 2, and index 3
        /// is shown.
        /// </summary>
        private void BtnDireita_Clicked(object sender, System.EventArgs e)
        {
            if (!botoesDesabilitados)
            {
                this.btVarProx.IsVisible = true;
            }
            this.conteudoBotoesLayout.Children.Clear();
            this.responderProxArvore();
            this.vPOSICAO = this.vPosicaoArvore - 1;
            App.Respondendo.Secao = 1;
            this.stFuste.BackgroundColor = Color.White;
            this.stArvore.BackgroundColor = Color.FromHex("dbb573");
            this.fcResponderProximo(null, false);
        }

        /// <summary>
        /// Moves to the previous tree without saving. responderAntArvore keeps the tree number at 1
        /// or above outside dominant mode, and the stem and section restart at 1.
        /// </summary>
        private void BtnEsquerda_Clicked(object sender, System.EventArgs e)
        {
            if (App.Respondendo.Arvore >= 1)
            {
                if (!botoesDesabilitados)
                {
                    this.btVarProx.IsVisible = true;
                }
                this.conteudoBotoesLayout.Children.Clear();
                this.responderAntArvore();
                App.Respondendo.Fuste = 1;
                App.Respondendo.Secao = 1;
                this.stFuste.BackgroundColor = Color.White;
                this.stArvore.BackgroundColor = Color.FromHex("dbb573");
                this.vPOSICAO = this.vPosicaoArvore - 1;
                this.fcResponderProximo(null, false);
            }
        }

        /// <summary>
        /// Moves to the next row and restarts at tree 1, which fcResponderProximo maps to the first
        /// plot in listaMedicoesParcelas. vPosicaoFila is pointed just below the tree anchor as
        /// well.
        /// </summary>
        private void BtnCima_Clicked(object sender, System.EventArgs e)
        {
            if (!botoesDesabilitados)
            {
                this.btVarProx.IsVisible = true;
            }
            this.conteudoBotoesLayout.Children.Clear();
            App.Respondendo.Fila++;
            App.Respondendo.Arvore = 1;

            this.vPOSICAO = this.vPosicaoArvore - 1;
            this.vPosicaoFila = this.vPosicaoArvore - 1;

            if(this.vPosicaoSecao != null)
            {
                App.Respondendo.Secao = 1;
            }

            this.fcResponderProximo(null, false);
            this.stNroParcela.BackgroundColor = Color.FromHex("dbb573");
            this.stArvore.BackgroundColor = Color.White;
            this.stFuste.BackgroundColor = Color.White;
        }

        /// <summary>
        /// Moves to the previous row only when the row number is above 1; on row 1 nothing happens
        /// except showing the Next button.
        /// </summary>
        private void BtnBaixo_Clicked(object sender, System.EventArgs e)
        {
            if (!botoesDesabilitados)
            {
                this.btVarProx.IsVisible = true;
            }
            // Row numbers therefore never go below 1 through this button.
            if (App.Respondendo.Fila > 1)
            {
                this.conteudoBotoesLayout.Children.Clear();
                App.Respondendo.Fila--;
                App.Respondendo.Arvore = 1;
                App.Respondendo.Secao = 1;
                this.vPOSICAO = this.vPosicaoArvore - 1;
                this.vPosicaoFila = this.vPosicaoArvore - 1;

                if (this.vPosicaoSecao != null)
                {
                    App.Respondendo.Secao = 1;
                }
                this.fcResponderProximo(null, false);
                this.stNroParcela.BackgroundColor = Color.FromHex("dbb573");
                this.stArvore.BackgroundColor = Color.White;
                this.stFuste.BackgroundColor = Color.White;
            }
        }

        /// <summary>
        /// Matches the typed code followed by " -", so "1" selects "1 - A" and not "12 - B". When
        /// nothing matches, IndexOf gives -1 and the picker selection is cleared.
        /// </summary>
        private void ERespostaLista_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.eRespostaLista.Text != "")
            {
                string valorBusca = this.eRespostaLista.Text;
                string Item = this.pkListaValores.Items.FirstOrDefault(a => a.StartsWith(valorBusca + " -"));
                if (Item != null || Item != "")
                {
                    this.pkListaValores.SelectedIndex = this.pkListaValores.Items.IndexOf(Item);
                }
            }
        }

        /// <summary>
        /// Finalizes every plot in listaMedicoesParcelas that has result rows. For each row it
        /// switches PARCELA and MEDICAO to that row's plot and measurement and stores the plot's
        /// time plus the seconds since tempoInicial. The first row of an unfinished plot marks it
        /// finalized and raises NUM_PARCELAS_REAL by 1. The result of the base back-button handler
        /// is returned.
        /// </summary>
        public bool ClickaFinalizar()
        {
            foreach (var resultados in App.Database.Get<SPP_RESULTADOS2>().Where(a => App.Respondendo.listaMedicoesParcelas.Select(s => s.CD_MEDICAO_PARCELA).Contains(a.CD_MEDICAO_PARCELA)))
            {
                App.Respondendo.PARCELA = App.Respondendo.listaMedicoesParcelas.Where(x => x.CD_PARCELA == resultados.CD_PARCELA).FirstOrDefault();
                App.Respondendo.MEDICAO = App.Database.Get<SPP_MEDICOES>().Where(x => x.CD_MEDICAO == resultados.CD_MEDICAO).FirstOrDefault();
                // status is the list element itself, so marking it finalized makes later rows of
                // the same plot skip the counting block below.
                status = App.Respondendo.PARCELA;
                if (resultados == null)
                {
                    this.DisplayAlert(AppResources.aviso, AppResources.paraFinalizarUmaAmostra, AppResources.ok);
                }
                else
                {
                    final = DateTime.Now;
                    TimeSpan diferenca = final - tempoInicial;
                    // With 90 seconds since tempoInicial and 30 already stored for the plot,
                    // QTD_TEMPO_COLETA becomes 120.
                    var tempo = diferenca.TotalSeconds;

                    resultados.QTD_TEMPO_COLETA = App.Respondendo.PARCELA.QTD_TEMPO_COLETA + tempo;
                    if (this.status.FLAG_FINALIZADO != "S")
                    {
                        this.status.FLAG_FINALIZADO = "S";

                        try
                        {
                            App.Respondendo.MEDICAO.NUM_PARCELAS_REAL = App.Respondendo.MEDICAO.NUM_PARCELAS_REAL + 1;
                            // The plot row, the result row and the measurement count are written
                            // in that order. The SQL update targets every SPP_MEDICOES row with
                            // the same CD_MEDICAO_PLANTIO.
                            App.Database.UpdateTable(this.status);
                            var sql = "update SPP_MEDICOES set NUM_PARCELAS_REAL= " + App.Respondendo.MEDICAO.NUM_PARCELAS_REAL.ToString() + " where SPP_MEDICOES.CD_MEDICAO_PLANTIO= " + App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO.ToString();

                            App.Database.UpdateTable(resultados);
                            App.Database.ExecuteEscalar<SPP_MEDICOES>(sql);
                            ((MasterDetailPage)App.Navegador.Parent).Master = App.MenuPadrao;
                            App.MenuPadrao.Reload();

                        }
                        catch (Exception e)
                        {
                            this.DisplayAlert(AppResources.erro, e.Message, AppResources.ok);
                        }
                    }
                }
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Public variant of the height toggle. For non-cubage measurements it also makes the list
        /// controls and the Next button visible before rebuilding lItens.
        /// </summary>
        public async void fillAlturaObjetivos()
        {
            if (App.Respondendo.MEDICAO.FLAG_CUBAGEM == "S")
            {
                eRespostaVariavelTexto.Unfocus();
                this.Navigation.PushModalAsync(new GraficoAlturaModal());
            }
            else {
                App.Respondendo.TIPO_ALTURA = App.Respondendo.TIPO_ALTURA ? false : true;
                btnAltura.Icon = App.Respondendo.TIPO_ALTURA ? "btnalturaon.png" : "btnaltura.png";
                this.eRespostaLista.IsVisible = true;
                this.pkListaValores.IsVisible = true;
                
                if (!botoesDesabilitados)
                {
                    this.btVarProx.IsVisible = true;
                }

                if (App.Respondendo.TIPO_ALTURA)
                {
                    lItens = App.Database.Get<SPP_OBJETIVOS_MEDICAO>().Where(a => a.CD_OBJETIVO_MEDICAO == App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO).OrderBy(a => a.NUM_ITEM_MEDICAO_SEQ).OrderByDescending(a => a.CD_NIVEL).ToList<SPP_OBJETIVOS_MEDICAO>();
                }
                else {
                    lItens = App.Database.Get<SPP_OBJETIVOS_MEDICAO>().Where(a => a.CD_OBJETIVO_MEDICAO == App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO && a.FLAG_ALTURA == "N").OrderBy(a => a.NUM_ITEM_MEDICAO_SEQ).OrderByDescending(a => a.CD_NIVEL).ToList<SPP_OBJETIVOS_MEDICAO>();
                }
            }
        }

        /// <summary>
        /// Steps back one item. The position is lowered by 2 because fcResponderProximo adds 1:
        /// from 5 it becomes 3 and index 4 is shown. flagPrevious makes skipped items keep stepping
        /// backwards during that call.
        /// </summary>
        public void BtVarAnt_Clicked(object sender, System.EventArgs e)
        {
            flagPrevious = true;
            this.conteudoBotoesLayout.Children.Clear();
            this.vPosicaoBack = this.vPOSICAO;
            this.vPOSICAO = this.vPOSICAO - 2;
            this.fcResponderProximo(null, false);
            if (!botoesDesabilitados)
            {
                this.btVarProx.IsVisible = true;
            }
            flagPrevious = false;
            // From index 0 the position becomes -2, then -1 inside fcResponderProximo, which shows
            // nothing. Here the alert appears and the saved position 0 is restored.
            if (this.vPOSICAO < 0)
            {
                this.DisplayAlert(AppResources.alert, AppResources.naoExisteItensAnteriores, AppResources.ok);
                this.vPOSICAO = this.vPosicaoBack;
            }
        }

        /// <summary>
        /// Saves the answer with flagNext set. For button-type items, salvarResposta then returns
        /// true without storing anything, so Next can pass them. Only an accepted save clears the
        /// buttons and moves on.
        /// </summary>
        private async void BtVarProx_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                flagNext = true;
                if (await this.salvarResposta(this.vPOSICAO.Value, (Button)sender))
                {
                    this.conteudoBotoes.Children.Clear();
                    this.conteudoBotoesLayout.Children.Clear();
                    this.fcResponderProximo(null, false);

                }
                flagNext = false;
            }
            catch (Exception erro)
            {
                await this.DisplayAlert(AppResources.alert, erro.Message, AppResources.ok);
            }
        }

        /// <summary>
        /// Saves the answer and then jumps to an anchor of an upper level before advancing. A
        /// position at or past the tree anchor goes to the section anchor; otherwise, past the stem
        /// anchor it goes to the tree anchor, and past the row anchor to the plot anchor. Any other
        /// position becomes null, which restarts at index 0.
        /// </summary>
        private async void BtFimNivel_Clicked(object sender, System.EventArgs e)
        {
            if (await this.salvarResposta(this.vPOSICAO.Value, null))
            {
                if (this.vPOSICAO >= this.vPosicaoArvore && this.vPosicaoArvore > 0)
                {
                    this.vPOSICAO = this.vPosicaoSecao;
                }

                else if (this.vPOSICAO >= this.vPosicaoFuste && this.vPosicaoFuste > 0)
                {
                    this.vPOSICAO = this.vPosicaoArvore;
                }

                else if (this.vPOSICAO >= this.vPosicaoArvore && this.vPosicaoArvore > 0)
                {
                    this.vPOSICAO = this.vPosicaoFila;
                }
                else if (this.vPOSICAO >= this.vPosicaoFila && this.vPosicaoFila > 0)
                {
                    this.vPOSICAO = this.vPosicaoParcela;
                }
                else
                {
                    this.vPOSICAO = null;
                }

                this.fcResponderProximo(null);
            }
        }

        /// <summary>
        /// Unlike the right arrow, this sets the position to the tree anchor itself and saves the
        /// entries for that item before advancing. Display therefore continues at the item after
        /// the anchor on the new tree.
        /// </summary>
        public async void proxArvore()
        {
            this.conteudoBotoesLayout.Children.Clear();
            this.responderProxArvore();
            App.Respondendo.Fuste = 1;
            App.Respondendo.Secao = 1;
            this.stFuste.BackgroundColor = Color.White;
            this.stArvore.BackgroundColor = Color.FromHex("dbb573");
            this.vPOSICAO = this.vPosicaoArvore;
            if (await this.salvarResposta(this.vPOSICAO.Value, null))
            {
                this.fcResponderProximo(null, false);
            }
        }

        /// <summary>
        /// Moves to the previous tree and saves the entries for the item just below the tree
        /// anchor. After the save, advancing shows the anchor item.
        /// </summary>
        public async void antArvore()
        {
            this.responderAntArvore();
            App.Respondendo.Fuste = 1;
            App.Respondendo.Secao = 1;
            this.stFuste.BackgroundColor = Color.White;
            this.stArvore.BackgroundColor = Color.FromHex("dbb573");
            this.vPOSICAO = this.vPosicaoArvore - 1;
            if (await this.salvarResposta(this.vPOSICAO.Value, null))
            {
                this.fcResponderProximo(null, false);
            }
         
        }

        /// <summary>
        /// Validates and stores the answer for the item at pos, returning false when the user is
        /// told to correct it or declines a warning. The checks run in order: mandatory and
        /// quality-mode emptiness, limit bands, consistency with earlier results, and cubage
        /// heights. The row is then found or created, filled from the button or the entries,
        /// checked for section diameter, saved, and reflected in the grouped list.
        /// </summary>
        public async Task<bool> salvarResposta(int pos, Button botao)
        {
            ocorrencia = 0;
            bool editar = false;
            // Parsing follows the device culture, so the decimal separator depends on the phone's
            // settings.
            CultureInfo ci = CultureInfo.CurrentCulture;
            // pos must be a valid index of lItens; any other value makes the array access throw.
            this.item = lItens.ToArray()[pos];

            // The flag was set by PulaVariavel when the item was shown. Only the text matching the
            // item's origin is checked, and a null Text is not equal to string.Empty, so it
            // passes.
            if (this._PERGUNTAOBRIGATORIA == true)
            {
                if ((item.FLAG_ORIGEM_ITEM_MEDICAO == "G" && this.eRespostaLista.Text == string.Empty) || (item.FLAG_ORIGEM_ITEM_MEDICAO != "G" && this.eRespostaVariavelTexto.Text == string.Empty))
                {
                    await this.DisplayAlert(AppResources.error, AppResources.empatyFieldError, AppResources.ok);
                    return false;
                }
            }

            // In quality mode every non-button item needs some text: both entries empty, or both
            // null, is refused.
            if (Constantes.MODOAPP == Constantes.MODO_QUALIDADE && item.FLAG_NATUREZA != "B")
            {
                if ((this.eRespostaLista.Text == string.Empty && this.eRespostaVariavelTexto.Text == string.Empty) || (this.eRespostaLista.Text == null && this.eRespostaVariavelTexto.Text == null))
                {
                    await this.DisplayAlert(AppResources.error, AppResources.empatyFieldError, AppResources.ok);
                    return false;
                }
            }
            // Value items are checked against the limits returned for the item. Limits marked
            // audit-only are dropped outside audits, and the bands apply only when the entry has
            // text and either a functional group is found or the app is in quality mode.
            if (item.FLAG_ORIGEM_ITEM_MEDICAO == "V")
            {
                var limites = this.variaveisPageBO.getLimitesValidacao(item.CD_ITENS_MEDICAO);
                SPP_GRUPOS_FUNCIONAIS funcional = null;
                if (limites != null && limites.FLAG_EXCLUSIVO_AUDITORIA == "S" && App.Respondendo.MEDICAO.FLAG_AUDITORIA == "N")
                {
                    limites = null;
                }
                if (limites != null)
                {
                    funcional = App.Database.Get<SPP_GRUPOS_FUNCIONAIS>().FirstOrDefault(a => a.CD_GRUPO_FUNCIONAL == limites.CD_GRUPO_FUNCIONAL);
                }

                if ((this.eRespostaVariavelTexto.Text != null && this.eRespostaVariavelTexto.Text != "") && limites != null)
                {
                    if (funcional != null || Constantes.MODOAPP == Constantes.MODO_QUALIDADE)
                    {
                        // Bands, with INF 5, AVISO_INF 10, AVISO_SUP 40 and SUP 50: a value of 3
                        // is refused, 7 asks to continue, 10 and 25 pass silently, 45 asks, and 50
                        // is refused. A confirmed warning stores occurrence 5.
                        if (Convert.ToDouble(this.eRespostaVariavelTexto.Text, ci) < Convert.ToDouble(limites.NUM_LIMITE_AVISO_INF)
                            && Convert.ToDouble(this.eRespostaVariavelTexto.Text, ci) > Convert.ToDouble(limites.NUM_LIMITE_INF))
                        {
                            if (!await this.DisplayAlert(AppResources.alert, AppResources.variableOutBoundsContinue, AppResources.yes, AppResources.no))
                            {
                                return false;
                            }
                            ocorrencia = 5;
                        }
                        else if (Convert.ToDouble(this.eRespostaVariavelTexto.Text, ci) <= Convert.ToDouble(limites.NUM_LIMITE_INF))
                        {
                            // Not awaited; the method returns false while the alert is shown.
                            this.DisplayAlert(AppResources.alert, AppResources.variableOutBounds, AppResources.ok);
                            return false;
                        }
                        else if (Convert.ToDouble(this.eRespostaVariavelTexto.Text, ci) > Convert.ToDouble(limites.NUM_LIMITE_AVISO_SUP)
                            && Convert.ToDouble(this.eRespostaVariavelTexto.Text, ci) < Convert.ToDouble(limites.NUM_LIMITE_SUP))
                        {
                            if (!await this.DisplayAlert(AppResources.alert, AppResources.variableOutBoundsContinue, AppResources.yes, AppResources.no))
                            {
                                return false;
                            }
                            ocorrencia = 5;
                        }
                        else if (Convert.ToDouble(this.eRespostaVariavelTexto.Text, ci) >= Convert.ToDouble(limites.NUM_LIMITE_SUP))
                        {
                            await this.DisplayAlert(AppResources.alert, AppResources.variableOutBounds, AppResources.ok);
                            return false;
                        }
                        else
                        {
                            ocorrencia = 0;
                        }
                    }
                }
            }

            // Group items are compared with the previous result's class through
            // SPP_CLASSIFICACOES. Previous results marked audit-only are ignored outside audits.
            if (item.FLAG_ORIGEM_ITEM_MEDICAO == "G")
            {
                var resultadoAnterior = this.variaveisPageBO.getResultadoAnterior(this.item.CD_ITENS_MEDICAO);
                if (resultadoAnterior != null && resultadoAnterior.FLAG_EXCLUSIVO_AUDITORIA == "S" && App.Respondendo.MEDICAO.FLAG_AUDITORIA == "N")
                {
                    resultadoAnterior = null;
                }
                if (resultadoAnterior != null)
                {
                    // The typed list code, or the pressed button's code, is matched to a group
                    // attribute by ID_COLETOR, and the previous class is accepted only if some
                    // SPP_CLASSIFICACOES row links the previous and new attribute through
                    // functional groups.
                    var valorColetor = item.FLAG_NATUREZA == "B" && botao != null && !this.flagNext ? Int32.Parse(botao.Text.Substring(0, botao.Text.IndexOf("-"))) : Convert.ToInt32(this.eRespostaLista.Text);
                    var cdAtributo = App.Database.Get<SPP_GRUPOS_ATRIBUTOS>().Where(a => a.ID_COLETOR == valorColetor).FirstOrDefault().CD_GRUPO_ATRIBUTO;
                    // The previous class and the new attribute fill the two EXISTS clauses, in
                    // that order.
                    var classe = Convert.ToInt32(resultadoAnterior.CD_CLASSE_GRUPO_ATRIB);
                    var sql = @"select *
                                                    from SPP_CLASSIFICACOES a
                                                    where cd_itens_medicao = {0} and origem = 'F'
                                                    AND EXISTS(SELECT NULL FROM spp_grupos_funcionais X WHERE X.CD_GRUPO_FUNCIONAL = A.VALOR_INICIO AND X.CD_GRUPO_ATRIBUTO = {1})
                                                    AND EXISTS(SELECT NULL FROM spp_grupos_funcionais X WHERE X.CD_GRUPO_FUNCIONAL = A.VALOR_FIM AND X.CD_GRUPO_ATRIBUTO = {2})";
                    sql = string.Format(sql, this.item.CD_ITENS_MEDICAO, classe, cdAtributo);

                    // With no linking row, a previous result whose CD_VALIDACAO is 0 only informs
                    // the user. Any other validation code asks, and "no" refuses the answer.
                    if (App.Database.ExecuteEscalar<SPP_CLASSIFICACOES>(sql).Count == 0)
                    {
                        if (resultadoAnterior.CD_VALIDACAO == 0)
                        {
                            await this.DisplayAlert(AppResources.informationCollectionValue, AppResources.filledValueDifferent, AppResources.ok);
                        }
                        else if (!await this.DisplayAlert(AppResources.informationCollectionValue, AppResources.filledValueDifferentContinue, AppResources.yes, AppResources.no))
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                // Value items are compared with the previous value through OPERADOR_VALIDACAO. The
                // previous value is on the left: with ">" and a previous value of 20, a new value
                // of 15 raises the message.
                var resultadoAnterior = this.variaveisPageBO.getResultadoAnteriorVar(this.item.CD_ITENS_MEDICAO);
                if (resultadoAnterior != null && resultadoAnterior.FLAG_EXCLUSIVO_AUDITORIA == "S" && App.Respondendo.MEDICAO.FLAG_AUDITORIA == "N")
                {
                    resultadoAnterior = null;
                }
                if (resultadoAnterior != null)
                {
                    bool jump = false;
                    // Text for the message only. An operator outside the six compared below is
                    // described as "equal" but never triggers the message, because jump stays
                    // false.
                    var descricaoOperador = resultadoAnterior.OPERADOR_VALIDACAO == ">=" ? AppResources.greaterEqual : resultadoAnterior.OPERADOR_VALIDACAO == ">" ? AppResources.greater : resultadoAnterior.OPERADOR_VALIDACAO == "<=" ? AppResources.lessEqual : resultadoAnterior.OPERADOR_VALIDACAO == "<" ? AppResources.less : resultadoAnterior.OPERADOR_VALIDACAO == "!=" ? AppResources.different : AppResources.equal;

                    if (resultadoAnterior.OPERADOR_VALIDACAO == ">=")
                    {
                        if (resultadoAnterior.VALOR_RESULTADO >= Convert.ToDouble(this.eRespostaVariavelTexto.Text, ci))
                        {
                            jump = true;
                        }
                    }
                    else if (resultadoAnterior.OPERADOR_VALIDACAO == ">")
                    {
                        if (resultadoAnterior.VALOR_RESULTADO > Convert.ToDouble(this.eRespostaVariavelTexto.Text, ci))
                        {
                            jump = true;
                        }
                    }
                    else if (resultadoAnterior.OPERADOR_VALIDACAO == "<")
                    {
                        if (resultadoAnterior.VALOR_RESULTADO < Convert.ToDouble(this.eRespostaVariavelTexto.Text, ci))
                        {
                            jump = true;
                        }
                    }
                    else if (resultadoAnterior.OPERADOR_VALIDACAO == "<=")
                    {
                        if (resultadoAnterior.VALOR_RESULTADO <= Convert.ToDouble(this.eRespostaVariavelTexto.Text, ci))
                        {
                            jump = true;
                        }
                    }
                    else if (resultadoAnterior.OPERADOR_VALIDACAO == "!=")
                    {
                        if (!(resultadoAnterior.VALOR_RESULTADO == Convert.ToDouble(this.eRespostaVariavelTexto.Text, ci)))
                        {
                            jump = true;
                        }
                    }
                    else if (resultadoAnterior.OPERADOR_VALIDACAO == "==")
                    {
                        if (resultadoAnterior.VALOR_RESULTADO == Convert.ToDouble(this.eRespostaVariavelTexto.Text, ci))
                        {
                            jump = true;
                        }
                    }
                    // A previous result with CD_VALIDACAO 0 only informs; any other code asks, and
                    // "no" refuses the answer.
                    if (jump)
                    {
                        if (resultadoAnterior.CD_VALIDACAO == 0)
                        {
                            await this.DisplayAlert(AppResources.informationCollectionValue, AppResources.previousValue + "(" + resultadoAnterior.VALOR_RESULTADO.ToString() + ") " + AppResources.itIs + " " + descricaoOperador + " " + AppResources.completedResult, AppResources.ok);
                        }
                        else if (!await this.DisplayAlert(AppResources.informationCollectionValue, AppResources.previousValue + "(" + resultadoAnterior.VALOR_RESULTADO.ToString() + ") " + AppResources.itIs + " " + descricaoOperador + " " + AppResources.completedResultContinue, AppResources.yes, AppResources.no))
                        {
                            return false;
                        }
                    }
                }
            }
            // Runs for every measurement whose cubage flag is not "N". The total-height item must
            // have text, and it sets the ceiling for the section heights.
            if (App.Respondendo.MEDICAO.FLAG_CUBAGEM != "N")
            {
                if (this.item.FLAG_CUB_ALT_TOTAL == "S")
                {
                    if (this.eRespostaVariavelTexto.Text == "")
                    {
                        await this.DisplayAlert(AppResources.error, AppResources.empatyFieldError, AppResources.ok);
                        return false;
                    }
                    this.ALTURA_CUB_MAX = Convert.ToDouble(this.eRespostaVariavelTexto.Text, ci);
                }

                if (this.item.FLAG_CUB_SEC_ALT == "S")
                {
                    // An empty section height counts as 0. With a ceiling of 25, a value of 26 is
                    // refused and focus returns to the entry; a value of 12 raises
                    // ALTURA_CUB_ATUAL to 12 unless it is already higher.
                    var valor = this.eRespostaVariavelTexto.Text == "" ? 0 : Convert.ToDouble(this.eRespostaVariavelTexto.Text, ci);

                    if (valor > this.ALTURA_CUB_MAX)
                    {
                        await this.DisplayAlert(AppResources.error, AppResources.maxHeightExceededError + "(" + this.ALTURA_CUB_MAX.ToString() + ") ," + AppResources.typeAgain, AppResources.ok);
                        this.eRespostaVariavelTexto.Focus();
                        return false;
                    }
                    this.ALTURA_CUB_ATUAL = this.ALTURA_CUB_ATUAL > valor ? this.ALTURA_CUB_ATUAL : valor;
                }
            }
            if (item.FLAG_ORIGEM_ITEM_MEDICAO == "G")
            {
                this.eRespostaLista.Placeholder = "";
            }
            else
            {
                this.eRespostaVariavelTexto.Placeholder = "";
            }
            
            // Looks for a stored row for this item and plantation. Null means a new row is built
            // below, and editar stays false.
            var resultado = this.variaveisPageBO.getResultadosPageSalvaResposta(item.CD_ITENS_MEDICAO, 
                                                                            App.Respondendo.MEDICAO.CD_PLANTIO);
            // Pressing Next on a button item with no stored answer is refused when the item is
            // mandatory or the app is in quality mode, unless the item's NIVEL is 3.
            if (resultado == null && this.flagNext && item.FLAG_NATUREZA == "B")
            {
                if (this._PERGUNTAOBRIGATORIA == true || Constantes.MODOAPP == Constantes.MODO_QUALIDADE)
                {
                    if (item.NIVEL != 3)
                    {
                            await this.DisplayAlert(AppResources.error, AppResources.empatyFieldError, AppResources.ok);
                            return false;
                    }
                }
            }

            // Next never stores a button answer. Button answers are stored only through
            // BtnNovo_Clicked, which passes the pressed button.
            if(this.flagNext && item.FLAG_NATUREZA == "B")
            {
                return true;
            }

            // Level-3 answers are shared across the plantation: a stored level-3 row with the same
            // origin and key is reused instead of creating a new row.
            var resultado2 = this.variaveisPageBO.getResultadosPageNivel3(item.CD_CHAVE, App.Respondendo.MEDICAO.CD_PLANTIO, App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO);

            if(resultado2 != null && item.CD_NIVEL == 3)
            {
                if(resultado2.FLAG_ORIGEM_ITEM_MEDICAO == item.FLAG_ORIGEM_ITEM_MEDICAO && resultado2.CD_CHAVE == item.CD_CHAVE)
                {
                    resultado = resultado2;
                }
            }

            // A new row takes its position from App.Respondendo and its keys from the measurement,
            // plot and item. It is saved here and saved again after its value is filled in below,
            // except on finalized plots.
            if (resultado == null)
            {
                resultado = new SPP_RESULTADOS2();
                resultado.posicaocoluna = item.POS_COLUMN;
                resultado.CD_PLANTIO = App.Respondendo.MEDICAO.CD_PLANTIO;
                resultado.CD_MEDICAO = App.Respondendo.MEDICAO.CD_MEDICAO;
                resultado.CD_MEDICAO_PLANTIO = App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO;
                resultado.CD_ITENS_MEDICAO = item.CD_ITENS_MEDICAO;
                resultado.CD_USUARIO = App.usuarioLogado.cdUsuario;
                resultado.CD_PARCELA = App.Respondendo.PARCELA.CD_PARCELA;
                resultado.ID_PROJETO = App.Respondendo.MEDICAO.ID_PROJETO;
                resultado.ID_REGIAO = App.Respondendo.MEDICAO.ID_REGIAO;
                resultado.CD_TALHAO = App.Respondendo.MEDICAO.CD_TALHAO;
                resultado.NUM_ARVORE = App.Respondendo.Arvore;
                resultado.NUM_FILA = App.Respondendo.Fila;
                resultado.NUM_FUSTE = App.Respondendo.Fuste;
                resultado.NUM_SECAO = App.Respondendo.Secao;
                resultado.CD_MEDICAO_PARCELA = App.Respondendo.PARCELA.CD_MEDICAO_PARCELA;
                resultado.CORD_X = App.Respondendo.PARCELA.COORD_X;
                resultado.CORD_Y = App.Respondendo.PARCELA.COORD_Y;
                resultado.CD_NIVEL = item.CD_NIVEL;
                resultado.DATA_MEDICAO = DateTime.Now;
                // Rows created without an operation code store 0.
                resultado.CD_OPERACAO = App.Respondendo.CD_OPERACAO.HasValue ? App.Respondendo.CD_OPERACAO.Value : 0;
                resultado.CD_CHAVE = item.CD_CHAVE;
                resultado.nomeChave = item.NOM_CHAVE;
                resultado.FLAG_ORIGEM_ITEM_MEDICAO = item.FLAG_ORIGEM_ITEM_MEDICAO;
                resultado.CD_OBJETIVO_MEDICAO = item.CD_OBJETIVO_MEDICAO;
                resultado.NRO_PARCELA = App.Respondendo.PARCELA.NRO_PARCELA;
                resultado.CD_TAMANHO_PARCELA = App.Respondendo.CD_TAMANHO_PARCELA;
                resultado.CD_OCORRENCIA = this.ocorrencia;
                resultado.CD_FORNECEDOR = App.Respondendo.MEDICAO.CD_FORNECEDOR;
                resultado.CD_UNIDADE_GESTAO = App.Respondendo.MEDICAO.CD_UNIDADE_GESTAO;
                resultado.ManagementUnit = App.Respondendo.MEDICAO.CD_UNIDADE_GESTAO.ToString();

                if (App.Respondendo.PARCELA.FLAG_FINALIZADO != "S")
                {
                    App.Database.Save(resultado);
                }
            }
            else
            {
                editar = true;
            }
            // Button text has the form "ID-name", and the part before the first "-" is the code:
            // "4-Name" gives 4. For group items the code selects the attribute within the item's
            // group, and that attribute's FLAG_FUSTE sets BIFURCADA.
            if (this.item.FLAG_NATUREZA == "B")
            {
                if (botao != null)
                {
                    var respostaAtributo = Int32.Parse(botao.Text.Substring(0, botao.Text.IndexOf("-")));
                    resultado.CD_GRUPO_ATRIBUTO = item.FLAG_ORIGEM_ITEM_MEDICAO == "G" ? this.lsAtributos.First(a => a.ID_COLETOR == respostaAtributo && a.CD_GRUPO == item.CD_CHAVE).CD_GRUPO_ATRIBUTO : 0;
                    resultado.VLR_VARIAVEL = item.FLAG_ORIGEM_ITEM_MEDICAO == "G" ? Convert.ToDouble(respostaAtributo, ci) : Convert.ToDouble(Int32.Parse(botao.Text.Substring(botao.Text.IndexOf("-"), botao.Text.Length)), ci);
                    string segundofuste = item.FLAG_ORIGEM_ITEM_MEDICAO == "G" ? this.lsAtributos.First(a => a.ID_COLETOR == respostaAtributo && a.CD_GRUPO == item.CD_CHAVE).FLAG_FUSTE : "N";
                    if (item.FLAG_ORIGEM_ITEM_MEDICAO == "G")
                    {
                        this.BIFURCADA = segundofuste == "S" ? true : false;
                    }
                }
            }
            else {
                // Entry branch. Any exception while resolving the attribute, such as a code with
                // no attribute in the item's group, ends in an alert and false.
                try
                {
                    int liGUIDs = 0;
                    if (this.eRespostaLista.Text != "" && this.pkListaValores.SelectedItem != null)
                    {
                        // Only the first character of the selected picker entry is read, so "7 -
                        // Name" gives 7.
                        liGUIDs = Convert.ToInt32(Convert.ToString(this.pkListaValores.SelectedItem.ToString()[0]));
                    }
                    if (item.FLAG_ORIGEM_ITEM_MEDICAO != "V")
                    {
                        // When the code box is empty, the picker's value liGUIDs is used;
                        // otherwise the typed code is parsed.
                        var respostaAtributo = item.FLAG_ORIGEM_ITEM_MEDICAO != "G" && this.eRespostaLista.Text == "" || this.eRespostaLista.Text == "" ? liGUIDs : Int32.Parse(this.eRespostaLista.Text);

                        resultado.CD_GRUPO_ATRIBUTO = item.FLAG_ORIGEM_ITEM_MEDICAO != "G" ? 0 : this.lsAtributos.First(a => a.ID_COLETOR == respostaAtributo && a.CD_GRUPO == item.CD_CHAVE).CD_GRUPO_ATRIBUTO;
                        resultado.nome_atributo = eRespostaVariavelTexto.Text;
                        string segundofuste = item.FLAG_ORIGEM_ITEM_MEDICAO != "G" ? "N" : this.lsAtributos.First(a => a.ID_COLETOR == respostaAtributo && a.CD_GRUPO == item.CD_CHAVE).FLAG_FUSTE;
                        if (item.FLAG_ORIGEM_ITEM_MEDICAO == "G")
                        {
                            this.BIFURCADA = segundofuste == "S" ? true : false;
                        }
                    }
                    // A value that does not parse goes to TXT_VARIAVEL as text instead, and
                    // VLR_VARIAVEL keeps what it held. That is how text answers are stored.
                    try
                    {
                        resultado.VLR_VARIAVEL = item.FLAG_ORIGEM_ITEM_MEDICAO == "G" ? (this.eRespostaLista.Text == "" ? liGUIDs : Convert.ToDouble(this.eRespostaLista.Text, ci)) : (this.eRespostaVariavelTexto.Text == "" ? 0 : Convert.ToDouble(this.eRespostaVariavelTexto.Text, ci));
                        resultado.nome_atributo = this.eRespostaVariavelTexto.Text;
                        resultado.TXT_VARIAVEL = "";
                        resultado.CD_OCORRENCIA = this.ocorrencia;
                    }
                    catch (Exception)
                    {
                        resultado.TXT_VARIAVEL = item.FLAG_ORIGEM_ITEM_MEDICAO == "G" ? (this.eRespostaLista.Text == "" ? Convert.ToString(liGUIDs) : this.eRespostaLista.Text) : (this.eRespostaVariavelTexto.Text == "" ? "0" : this.eRespostaVariavelTexto.Text);
                    }
                }
                catch (Exception E)
                {
                    await this.DisplayAlert("Aviso", E.Message, AppResources.ok);
                    return false;
                }
            }
            // Section diameters must not grow up the stem: a value larger than the same item in
            // the previous section of the same tree is refused, and a row created for it is removed.
            if (item.FLAG_CUB_SEC_DI == "S")
            {
                // Finds the same item in section Secao - 1 of the same tree, stem and row; in
                // section 1 this looks for section 0.
                var rSecaoAnterior = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_PLANTIO == this.objetivo.CD_PLANTIO
                                                                                && a.CD_MEDICAO == this.objetivo.CD_MEDICAO
                                                                                && a.CD_PARCELA == App.Respondendo.PARCELA.CD_PARCELA
                                                                                && a.NUM_ARVORE == App.Respondendo.Arvore
                                                                                && a.NUM_FILA == App.Respondendo.Fila
                                                                                && a.NUM_FUSTE == App.Respondendo.Fuste
                                                                                && a.NUM_SECAO == App.Respondendo.Secao - 1
                                                                                && a.CD_ITENS_MEDICAO == item.CD_ITENS_MEDICAO).FirstOrDefault();
                // With 22 stored for section 2, a diameter of 24 in section 3 is refused and 21 is
                // accepted. An edited row keeps its stored value; only a row created in this call
                // is deleted.
                if (rSecaoAnterior != null && resultado.VLR_VARIAVEL > rSecaoAnterior.VLR_VARIAVEL)
                {
                    if (!editar)
                        App.Database.Delete<SPP_RESULTADOS2>(resultado.Id);
                    await this.DisplayAlert(AppResources.error, AppResources.diamterLargerPreviousError, AppResources.ok);
                    return false;
                }
            }
            // Both entries are cleared only after every check has passed, so a refused answer
            // stays on screen for correction.
            this.eRespostaLista.Text = "";

            this.eRespostaVariavelTexto.Text = "";

            this.textoGrid = this.btnVisualizar.Text == AppResources.viewAll ? AppResources.viewDominant + "(" + Convert.ToInt16(this.status.AREA_PARCELA / this.ValorFator).ToString() + ")" : AppResources.viewAll;

            // A tree change clears the last-value label and the saved-answer count.
            if (this.arvoreAnterior != App.Respondendo.Arvore)
            {
                this.lbUltimoValor.Text = "";
                this.pulaLinha = 0;
            }

            // Rows of a finalized plot are never written, although the checks above still run.
            if (App.Respondendo.PARCELA.FLAG_FINALIZADO != "S")
            {
                App.Database.Save(resultado);
            }

            // The grouped list is updated for non-button items that are not shared level-3 rows.
            // An edit rebuilds the group text; a new row appends to it.
            if (item.FLAG_NATUREZA != "B" && resultado2 == null)
            {
                if (App.Respondendo.PARCELA.FLAG_FINALIZADO != "S")
                {
                    if (editar)
                    {
                        this.addResultadosListagem(resultado, true);
                    }
                    else {
                        this.addResultadosListagem(resultado);
                    }
                }
            }

            this.arvoreAnterior = App.Respondendo.Arvore;
            this.pulaLinha++;

            // On a finalized plot, Next and the right arrow are disabled when this row matches the
            // last stored row of the plot in group and item name, which ends browsing at the last
            // collected answer.
            if (App.Respondendo.PARCELA.FLAG_FINALIZADO == "S")
            {
                var valorAnteriro = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_MEDICAO_PARCELA == App.Respondendo.PARCELA.CD_MEDICAO_PARCELA
                                                                                && a.CD_PARCELA == App.Respondendo.PARCELA.CD_PARCELA
                                                                                && a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO
                                                                                && a.CD_MEDICAO_PLANTIO == App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO).LastOrDefault();

                if (resultado.GRUPO == valorAnteriro.GRUPO && resultado.NOMEITEMMEDICAO == valorAnteriro.NOMEITEMMEDICAO)
                {
                    this.btVarProx.IsEnabled = false;
                    this.btnDireita.IsEnabled = false;
                }
                }

            // Adds the note item once results exist. Under "nivel2" only tree- and plot-level rows
            // of the plot are counted; otherwise every row of the plot and measurement counts.
            if (!base.ToolbarItems.Contains(btnDescricao))
            {
                int ocorrencias = 0;
                var salvaIdMedicaoParcela = App.Respondendo.PARCELA.CD_MEDICAO_PARCELA;
                var salvaIdMedicao = App.Respondendo.MEDICAO.CD_MEDICAO;

                if (App.Respondendo.nivelTotal == "nivel2")
                {
                    ocorrencias = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_MEDICAO_PARCELA == salvaIdMedicaoParcela
                                                                                    && a.CD_PARCELA == App.Respondendo.PARCELA.CD_PARCELA
                                                                                    && a.CD_MEDICAO == salvaIdMedicao
                                                                                    && (a.CD_NIVEL == 2 || a.CD_NIVEL == 1)).Count();
                }
                else {
                    ocorrencias = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_MEDICAO_PARCELA == salvaIdMedicaoParcela
                                                                                     && a.CD_MEDICAO == salvaIdMedicao).Count();
                }
                if (ocorrencias != 0)
                {
                    base.ToolbarItems.Add(btnDescricao);
                }
            }
            return true;
        }

        /// <summary>
        /// Keeps the SPP_RESULTADOS_LIST_GROUP row for the result's group in step with its answers
        /// and moves it to the top of the shared list, or to the bottom when the navigation buttons
        /// are hidden, then scrolls to it. A group row is created only for results whose level is
        /// neither 2 nor 3.
        /// </summary>
        private void addResultadosListagem(SPP_RESULTADOS2 resultado, bool edicao = false)
        {
            SPP_RESULTADOS_LIST_GROUP listaGrupo = App.Database.Get<SPP_RESULTADOS_LIST_GROUP>().Where(a => a.GRUPO == resultado.GRUPO
                                                                                                                && a.CD_MEDICAO == resultado.CD_MEDICAO
                                                                                                                && a.CD_MEDICAO_PARCELA == resultado.CD_MEDICAO_PARCELA).FirstOrDefault();

            if (listaGrupo != null)
            {
                if (edicao)
                {
                    string totalItens = "";
                    // On an edit, the group text is rebuilt from the group's level 1, 5 and 3
                    // rows, joined with no separator: names "A" and "B" give "AB".
                    foreach (var item in App.Database.Get<SPP_RESULTADOS2>().Where(a => a.GRUPO == resultado.GRUPO
                                                                                        && a.CD_MEDICAO == resultado.CD_MEDICAO
                                                                                        && a.CD_PARCELA == resultado.CD_PARCELA
                                                                                        && a.CD_MEDICAO_PARCELA == resultado.CD_MEDICAO_PARCELA
                                                                                        && (a.CD_NIVEL == 1 || a.CD_NIVEL == 5 || a.CD_NIVEL == 3)).ToList())
                    {
                        totalItens = totalItens + item.nome_variavel;
                    }
                    listaGrupo.NOMEITEMMEDICAO = totalItens;
                }
                else {
                    listaGrupo.NOMEITEMMEDICAO = listaGrupo.NOMEITEMMEDICAO + resultado.nome_variavel;
                }
                App.Database.Save(listaGrupo);
                // The old list entry for the group is removed first, so the group appears once.
                ResultadosPage.retGrupo.Remove(ResultadosPage.retGrupo.Where(a => a.GRUPO == listaGrupo.GRUPO).FirstOrDefault());

                if (!botoesDesabilitados)
                {
                    ResultadosPage.retGrupo.Insert(0, listaGrupo);
                    ResultadosPage.listaItens.ScrollTo(listaGrupo, ScrollToPosition.Start, true);
                }
                else {
                    ResultadosPage.retGrupo.Add(listaGrupo);
                    ResultadosPage.listaItens.ScrollTo(listaGrupo, ScrollToPosition.End, true);
                }

                // Rows not drawn in black are highlighted as dominant. The row is then read again
                // from the database, because dominantesDestacar may have changed it, and that copy
                // replaces the list entry.
                if (listaGrupo.corListagem != "#000000")
                {
                    gridsPage.dominantesDestacar();
                    SPP_RESULTADOS_LIST_GROUP listaGrupo2 = App.Database.Get<SPP_RESULTADOS_LIST_GROUP>().Where(a => a.GRUPO == listaGrupo.GRUPO
                                                                                                                && a.CD_MEDICAO == listaGrupo.CD_MEDICAO
                                                                                                                && a.CD_MEDICAO_PARCELA == listaGrupo.CD_MEDICAO_PARCELA).FirstOrDefault();
                    ResultadosPage.retGrupo.Remove(ResultadosPage.retGrupo.Where(a => a.GRUPO == listaGrupo.GRUPO).FirstOrDefault());

                    if (!botoesDesabilitados)
                    {
                        ResultadosPage.retGrupo.Insert(0, listaGrupo2);
                        ResultadosPage.listaItens.ScrollTo(listaGrupo2, ScrollToPosition.Start, true);
                    }
                    else {
                        ResultadosPage.retGrupo.Add(listaGrupo2);
                        ResultadosPage.listaItens.ScrollTo(listaGrupo2, ScrollToPosition.End, true);
                    }
                }
            }
            else {
                if (resultado.CD_NIVEL != 2 && resultado.CD_NIVEL != 3)
                {
                    var listaGrupo2 = new SPP_RESULTADOS_LIST_GROUP();
                    listaGrupo2.NOMEITEMMEDICAO = resultado.nome_variavel;
                    listaGrupo2.CD_MEDICAO_PARCELA = resultado.CD_MEDICAO_PARCELA;
                    listaGrupo2.CD_MEDICAO_PLANTIO = resultado.CD_MEDICAO_PLANTIO;
                    listaGrupo2.CD_MEDICAO = resultado.CD_MEDICAO;
                    listaGrupo2.CD_PARCELA = resultado.CD_PARCELA;
                    listaGrupo2.NUM_ARVORE = resultado.NUM_ARVORE;
                    listaGrupo2.NUM_FILA = resultado.NUM_FILA;
                    listaGrupo2.NUM_FUSTE = resultado.NUM_FUSTE;
                    listaGrupo2.NUM_SECAO = resultado.NUM_SECAO;
                    listaGrupo2.CD_NIVEL = resultado.CD_NIVEL;
                    listaGrupo2.CD_PLANTIO = resultado.CD_PLANTIO;
                    App.Database.Save(listaGrupo2);

                    if (!botoesDesabilitados)
                    {
                        ResultadosPage.retGrupo.Insert(0, listaGrupo2);
                        ResultadosPage.listaItens.ScrollTo(listaGrupo2, ScrollToPosition.Start, true);
                    }
                    else {
                        ResultadosPage.retGrupo.Add(listaGrupo2);
                        ResultadosPage.listaItens.ScrollTo(listaGrupo2, ScrollToPosition.End, true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the item should be skipped. Audit-only items are shown only in audits,
        /// and items with a shape/size row are skipped. An item without intensity rows is always
        /// shown. Otherwise the item is shown only when some earlier result matches one of its
        /// intensity rows in the row's scope, and skipped when none does.
        /// </summary>
        public bool PulaVariavel(SPP_OBJETIVOS_MEDICAO item)
        {
            var retornoFormatoTamanho = this.variaveisPageBO.getRetornaFormaTamanho(item.CD_ITENS_MEDICAO);

            if (item.FLAG_EXCLUSIVO_AUDITORIA == "S")
            {
                if (App.Respondendo.MEDICAO.FLAG_AUDITORIA == "S")
                {
                    return false;
                }
                return true;
            }

            if (!DratevikExtend.isEmptyOrNull(retornoFormatoTamanho))
            {
                return true;
            }
            var lsItensIntensidade = App.Database.Get<SPP_ITENS_MED_INTENSIDADE>().Where(a => a.CD_ITENS_MEDICAO == item.CD_ITENS_MEDICAO).ToList<SPP_ITENS_MED_INTENSIDADE>();
            if (lsItensIntensidade.Count.Equals(0))
            {
                return false;
            }

            foreach (var itemMed in lsItensIntensidade)
            {
                // The mandatory flag accumulates over the intensity rows and is reset to false
                // only by fcResponderProximo before this call.
                _PERGUNTAOBRIGATORIA = (_PERGUNTAOBRIGATORIA || (itemMed.FLAG_OBRIGATORIO == "S" ? true : false));
                // The Where calls only compose the filter; Count() runs it. The level of each
                // intensity row decides how far the filter narrows.
                var count = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO);

                // Inventory mode scopes by measurement-plantation and measurement-plot codes; the
                // other modes use the plantation code and plot number. Level 1 also narrows to the
                // current row, stem and tree.
                if (Constantes.MODOAPP == Constantes.MODO_INVENTARIO)
                {
                    if (itemMed.CD_NIVEL == 3 || itemMed.CD_NIVEL == 2 || itemMed.CD_NIVEL == 1)
                    {
                        count = count.Where(a => a.CD_MEDICAO_PLANTIO == App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO);
                    }
                    if (itemMed.CD_NIVEL == 2 || itemMed.CD_NIVEL == 1)
                    {
                        count = count.Where(a => a.CD_MEDICAO_PARCELA == App.Respondendo.PARCELA.CD_MEDICAO_PARCELA);
                    }

                }
                else {
                    if (itemMed.CD_NIVEL == 3 || itemMed.CD_NIVEL == 2 || itemMed.CD_NIVEL == 1)
                    {
                        count = count.Where(a => a.CD_PLANTIO == App.Respondendo.MEDICAO.CD_PLANTIO);
                    }

                    if (itemMed.CD_NIVEL == 2 || itemMed.CD_NIVEL == 1)
                    {
                        count = count.Where(a => a.NRO_PARCELA == App.Respondendo.PARCELA.NRO_PARCELA);
                    }
                }
                
                if (itemMed.CD_NIVEL == 1)
                {
                    count = count.Where(a => a.NUM_FILA == App.Respondendo.Fila && a.NUM_FUSTE == App.Respondendo.Fuste && a.NUM_ARVORE == App.Respondendo.Arvore);
                }

                // Example: a group row for attribute 40 at level 1 shows the item on a tree only
                // when that tree already has a result with attribute 40. For levels other than 1,
                // a missing attribute also sets fimMedicao.
                if (itemMed.FLAG_ORIGEM == "G")
                {
                    count = count.Where(a => a.CD_GRUPO_ATRIBUTO == itemMed.CD_GRUPO_ATRIBUTO);

                    if (count.Count() != 0)
                    {
                        this.fimMedicao = false;
                    }
                    else
                    {
                        if (itemMed.CD_NIVEL != 1)
                        {
                            this.fimMedicao = true;
                        }
                    }
                }

                // Functional-group rows match any result whose attribute belongs to that
                // functional group.
                if (itemMed.FLAG_ORIGEM == "F")
                {
                    var funcionais = App.Database.Get<SPP_GRUPOS_FUNCIONAIS>();
                    funcionais = funcionais.Where(a => a.CD_GRUPO_FUNCIONAL == itemMed.CD_GRUPO_FUNCIONAL);
                    count = count.Where(a => funcionais.Any(x => x.CD_GRUPO_ATRIBUTO == a.CD_GRUPO_ATRIBUTO));
                }

                if (count.Count() > 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Outside dominant mode, adds 1 to the tree number and restarts the stem, the section and
        /// both cubage heights. In dominant mode only the row, tree and stem change.
        /// </summary>
        public void responderProxArvore()
        {
            if (DOMINANTES && !ARRARVORESDOMINANTES.isEmptyOrNull())
            {
                Tuple<int, int, int> item = ARRARVORESDOMINANTES.Where(x => x.Item1 == App.Respondendo.Fila && x.Item2 == App.Respondendo.Arvore && x.Item3 == App.Respondendo.Fuste).FirstOrDefault();
                // With the list (1,2,1),(1,5,1),(2,3,1): from (1,5,1) the next tree is (2,3,1),
                // and from (2,3,1) it wraps to (1,2,1). A position not in the list gives -1 and
                // moves to index 0.
                int sequencia = ARRARVORESDOMINANTES.IndexOf(item);

                // Tuple inequality here compares references, which works because both sides are
                // elements of the same array. A tree off the list moves on to the first entry.
                if (sequencia < 0 || ARRARVORESDOMINANTES[sequencia] != ARRARVORESDOMINANTES.Last())
                {
                    App.Respondendo.Fila = ARRARVORESDOMINANTES[sequencia + 1].Item1;
                    App.Respondendo.Arvore = ARRARVORESDOMINANTES[sequencia + 1].Item2;
                    App.Respondendo.Fuste = ARRARVORESDOMINANTES[sequencia + 1].Item3;
                }
                else
                {
                    App.Respondendo.Fila = ARRARVORESDOMINANTES.FirstOrDefault().Item1;
                    App.Respondendo.Arvore = ARRARVORESDOMINANTES.FirstOrDefault().Item2;
                    App.Respondendo.Fuste = ARRARVORESDOMINANTES.FirstOrDefault().Item3;
                }
                return;
            }

            App.Respondendo.Arvore = App.Respondendo.Arvore + 1;
            App.Respondendo.Secao = 1;
            App.Respondendo.Fuste = 1;
            this.ALTURA_CUB_MAX = 0;
            this.ALTURA_CUB_ATUAL = 0;
        }

        /// <summary>
        /// Outside dominant mode, the tree number goes down by 1 but never below 1, and the stem,
        /// section and cubage heights restart.
        /// </summary>
        public void responderAntArvore()
        {
            if (DOMINANTES && !ARRARVORESDOMINANTES.isEmptyOrNull())
            {
                Tuple<int, int, int> item = ARRARVORESDOMINANTES.Where(x => x.Item1 == App.Respondendo.Fila && x.Item2 == App.Respondendo.Arvore && x.Item3 == App.Respondendo.Fuste).FirstOrDefault();
                int sequencia = ARRARVORESDOMINANTES.IndexOf(item);

                // Same reference comparison as in responderProxArvore. From the first entry, or
                // from a tree not in the list, this wraps to the last entry.
                if (sequencia >= 0 && ARRARVORESDOMINANTES[sequencia] != ARRARVORESDOMINANTES.FirstOrDefault())
                {
                    App.Respondendo.Fila = ARRARVORESDOMINANTES[sequencia - 1].Item1;
                    App.Respondendo.Arvore = ARRARVORESDOMINANTES[sequencia - 1].Item2;
                    App.Respondendo.Fuste = ARRARVORESDOMINANTES[sequencia - 1].Item3;
                }
                else
                {
                    App.Respondendo.Fila = ARRARVORESDOMINANTES.LastOrDefault().Item1;
                    App.Respondendo.Arvore = ARRARVORESDOMINANTES.LastOrDefault().Item2;
                    App.Respondendo.Fuste = ARRARVORESDOMINANTES.LastOrDefault().Item3;
                }
                return;
            }

            App.Respondendo.Arvore = App.Respondendo.Arvore > 1 ? App.Respondendo.Arvore - 1 : App.Respondendo.Arvore;
            App.Respondendo.Secao = 1;
            App.Respondendo.Fuste = 1;
            this.ALTURA_CUB_MAX = 0;
            this.ALTURA_CUB_ATUAL = 0;
        }

        /// <summary>
        /// Advances to the next item and redraws the page for it. The steps are: raise the
        /// position, wrap to a level anchor when past the end, choose the plot from the tree
        /// number, skip items, load any stored answer, and set the buttons and headers. It is async
        /// void, so callers go on after the first await. The resultado argument is overwritten, and
        /// puloColeta is true only on the skip recursion.
        /// </summary>
        public async void fcResponderProximo(SPP_RESULTADOS2 resultado = null, bool foco = true, bool puloColeta = false)
        {
            var lItensCount = lItens.Count();
            this.eRespostaLista.Placeholder = "";
            this.eRespostaVariavelTexto.Placeholder = "";
            CultureInfo ci = CultureInfo.CurrentCulture;

            // A cubage list without a section anchor must contain a total-height item; otherwise
            // an error is shown and the page is popped.
            if (App.Respondendo.MEDICAO.FLAG_CUBAGEM == "S" && (this.vPosicaoSecao == null))
            {
                if (!lItens.Any(a => a.FLAG_CUB_ALT_TOTAL == "S"))
                {
                    await this.DisplayAlert(AppResources.error, AppResources.mesuaremetCubeCollectionError, AppResources.ok);
                    await Navigation.PopAsync(true);
                }
            }

            // An empty list shows an error and closes the page; any exception from popping is
            // ignored.
            if (lItensCount == 0)
            {
                await this.DisplayAlert(AppResources.error, AppResources.noItensCollectError, AppResources.ok);
                try
                {
                    await Navigation.PopAsync(true);
                }
                catch (Exception e)
                {
                }
                return;
            }

            if (this.vPOSICAO == null)
            {
                this.vPOSICAO = 0;
            }
            else {
                this.vPOSICAO = this.vPOSICAO + 1;
            }

            // While stepping back, each skipped item moves the position down by a net 1. From 6,
            // BtVarAnt shows 5; if 5 is skipped, the recursion goes to 5 + 1 - 2 = 4.
            if (this.flagPrevious && puloColeta)
            {
                this.vPOSICAO = this.vPOSICAO - 2;
            }

            // Past the end, the first anchor present decides the wrap, checked in order: section,
            // stem, stand with fimMedicao, tree, row. A wrap to an anchor shows that anchor's item
            // directly, since no further 1 is added.
            if (this.vPOSICAO >= lItensCount)
            {
                if (this.vPosicaoSecao != null)
                {
                    // A tree is complete when the highest section height reaches the total height:
                    // with a total of 20, sections at 12 go on to section 2, and a section at 20
                    // moves to the next stem or tree.
                    if (this.ALTURA_CUB_ATUAL >= this.ALTURA_CUB_MAX)
                    {
                        if (this.BIFURCADA)
                        {
                            App.Respondendo.Fuste += 1;
                            this.stFuste.BackgroundColor = Color.FromHex("dbb573");
                            this.stArvore.BackgroundColor = Color.White;
                        }
                        else {
                            this.responderProxArvore();
                            App.Respondendo.Fuste = 1;
                            this.stFuste.BackgroundColor = Color.White;
                            this.stArvore.BackgroundColor = Color.FromHex("dbb573");
                        }
                        // Cova counts each finished stem or tree.
                        App.Respondendo.Cova += 1;
                        if (this.BIFURCADA)
                        {
                            this.vObjFuste++;
                        }
                        else {
                            this.vObjArvore++;
                        }
                        this.vPOSICAO = this.vPosicaoArvore;
                    }
                    else {
                        App.Respondendo.Secao += 1;
                        this.vObjSecao++;
                        this.vPOSICAO = this.vPosicaoSecao;
                    }
                }

                else if (this.vPosicaoFuste != null)
                {
                    App.Respondendo.Fuste += 1;
                    this.vObjFuste++;
                    this.vPOSICAO = this.vPosicaoFuste;

                }

                else if (this.vPosicaoTalhao != null && this.fimMedicao)
                {
                    // "Yes" hands finalization to ResultadosPage and stops; "no" restarts at the
                    // first item.
                    if (await this.DisplayAlert(AppResources.measurementCompleted, AppResources.measurementCompletedMessage, AppResources.yes, AppResources.no))
                    {
                        this.gridsPage.BtnFinalizar_Clicked(null, null, this);
                        return;
                    }
                    else {
                        this.vPOSICAO = 0;
                    }
                }

                else if (this.vPosicaoArvore != null)
                {
                    // Same stem-or-tree choice as the cubage branch, used when there is no section
                    // level.
                    if (this.BIFURCADA)
                    {
                        App.Respondendo.Fuste += 1;
                        this.stFuste.BackgroundColor = Color.FromHex("dbb573");
                        this.stArvore.BackgroundColor = Color.White;
                    }
                    else {
                        try
                        {
                            this.responderProxArvore();

                        }
                        catch (Exception e)
                        {
                            await DisplayAlert(AppResources.aviso, e.Message, AppResources.ok);
                        }
                        App.Respondendo.Fuste = 1;
                        this.stFuste.BackgroundColor = Color.White;
                        this.stArvore.BackgroundColor = Color.FromHex("dbb573");
                    }
                    App.Respondendo.Cova += 1;
                    if (this.BIFURCADA)
                    {
                        this.vObjFuste++;
                    }
                    else {
                        this.vObjArvore++;
                    }

                    this.vPOSICAO = this.vPosicaoArvore;
                }

                else if (this.vPosicaoFila != null)
                {
                    App.Respondendo.Fila++;
                    this.vObjFila++;

                    this.vPOSICAO = this.vPosicaoFila;
                }

                else
                {
                    this.vPOSICAO = 0;
                }

            }

            // Tree numbers run over the plots: with 10 plots, tree 11 asks to finalize, and
            // declining restarts at tree 1 and index 0. The tree number then selects the plot, so
            // PARCELA follows every tree move.
            int totalParcelas = App.Respondendo.listaMedicoesParcelas.Count();

            if (totalParcelas > 0)
            {
                if (App.Respondendo.Arvore > totalParcelas)
                {
                    if (await this.DisplayAlert(AppResources.measurementCompleted, AppResources.measurementCompletedMessage, AppResources.yes, AppResources.no))
                    {
                        this.gridsPage.BtnFinalizar_Clicked(null, null, this);
                        return;
                    }
                    else {
                        this.vPOSICAO = 0;
                        App.Respondendo.Arvore = 1;
                    }
                }
                
                App.Respondendo.PARCELA = App.Respondendo.listaMedicoesParcelas.ToArray()[App.Respondendo.Arvore - 1];
            }

            // A negative position, reached by stepping back before the start, shows nothing.
            if (this.vPOSICAO >= 0)
            {
                this.item = lItens.ToArray()[this.vPOSICAO.Value];
            }
            else {
                return;
            }

            if (item.CD_NIVEL == 1)
            {
                this.lbArvorePrincipal.Text = "Seq.";
            }

            // A default value fills the entry first; a stored answer loaded below replaces it.
            if (this.item.VLR_PADRAO != 0)
            {
                this.eRespostaVariavelTexto.Text = this.item.VLR_PADRAO.ToString();
            }
            // Cleared before PulaVariavel, which sets it again from this item's intensity rows.
            this._PERGUNTAOBRIGATORIA = false;
            // A skipped item recurses forward, and that call shows the next item.
            if (this.PulaVariavel(item))
            {
                this.fcResponderProximo(null, true, true);
                return;
            }
            if (this.item.FLAG_CUB_ALT_TOTAL == "S")
            {
                this.ID_ITEM_MEDICAO_CUB_ALT_TOTAL = this.item.CD_ITENS_MEDICAO;
            }

            if (this.item.FLAG_CUB_SEC_ALT == "S")
            {
                this.ID_ITEM_MEDICAO_CUB_SEC_ALT = this.item.CD_ITENS_MEDICAO;
            }
            this._NIVELATUAL = item.NIVEL;

            resultado = variaveisPageBO.getResultadosPage(item.CD_ITENS_MEDICAO, 
                                                            App.Respondendo.MEDICAO.CD_PLANTIO);

            // Reloads the stored total height for the current tree, and the stored section height
            // for the current section. The height check and the wrap decision then work after
            // navigating between trees.
            if(ITEM_ALTURA_TOTAL != null)
            {
                SPP_RESULTADOS2 ALTURARESULT2 = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_PLANTIO == this.objetivo.CD_PLANTIO
                                                                                                && a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO
                                                                                                && a.CD_PARCELA == App.Respondendo.PARCELA.CD_PARCELA
                                                                                                && a.NUM_ARVORE == App.Respondendo.Arvore
                                                                                                && a.CD_ITENS_MEDICAO == ITEM_ALTURA_TOTAL.CD_ITENS_MEDICAO).FirstOrDefault();
                if(ALTURARESULT2 != null)
                {
                    ALTURA_CUB_MAX = Convert.ToDouble(ALTURARESULT2.VLR_VARIAVEL, ci);
                }

                if(ITEM_ALTURA_PARCIAL != null)
                {
                    SPP_RESULTADOS2 ALTURARESULT2_P = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_PLANTIO == this.objetivo.CD_PLANTIO
                                                                                                && a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO
                                                                                                && a.CD_PARCELA == App.Respondendo.PARCELA.CD_PARCELA
                                                                                                && a.NUM_ARVORE == App.Respondendo.Arvore
                                                                                                && a.NUM_SECAO == App.Respondendo.Secao
                                                                                                && a.CD_ITENS_MEDICAO == ITEM_ALTURA_PARCIAL.CD_ITENS_MEDICAO).FirstOrDefault();
                    if (ALTURARESULT2_P != null)
                    {
                        ALTURA_CUB_ATUAL = ALTURARESULT2_P.VLR_VARIAVEL;
                    }
                }
            }

            // Read-only items get a disabled entry; items with FLAG_READ_ONLY "N" are editable.
            if (item.FLAG_READ_ONLY == "N")
            {
                this.eRespostaVariavelTexto.IsEnabled = true;
            }
            else
            {
                this.eRespostaVariavelTexto.IsEnabled = false;
            }

            // A shared level-3 row fills in when no stored answer was found and its origin and key
            // match the item.
            var resultadonivel3 = this.variaveisPageBO.getResultadosPageNivel3(item.CD_CHAVE, this.objetivo.CD_PLANTIO, this.objetivo.CD_OBJETIVO_MEDICAO);

            if(resultadonivel3 != null && resultado == null && item.CD_NIVEL == 3)
            {
                if(resultadonivel3.FLAG_ORIGEM_ITEM_MEDICAO == item.FLAG_ORIGEM_ITEM_MEDICAO && resultadonivel3.CD_CHAVE == item.CD_CHAVE)
                {
                    resultado = resultadonivel3;
                }
            }

            // A stored answer is shown, and editing is disabled on finalized plots. A numeric
            // answer is shown with commas turned into dots: 12,5 becomes "12.5".
            if (resultado != null)
            {
                if (item.FLAG_READ_ONLY == "N")
                {
                    this.eRespostaVariavelTexto.IsEnabled = App.Respondendo.PARCELA.FLAG_FINALIZADO != "S";
                }
                this.eRespostaLista.IsEnabled = App.Respondendo.PARCELA.FLAG_FINALIZADO != "S";
                this.eRespostaVariavelTexto.Text = resultado.TXT_VARIAVEL == "" ? (resultado.VLR_VARIAVEL).ToString().Replace(",", ".") : resultado.TXT_VARIAVEL;
                this.eRespostaLista.Text = resultado.VLR_VARIAVEL.ToString();
            }
            else {
                
                // A stand-level item already answered anywhere in the measurement and plantation
                // is loaded, saved and passed automatically. The "F" format gives two decimals: 3
                // becomes "3.00".
                if (item.NIVEL == 3)
                {
                    resultado = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_PLANTIO == this.objetivo.CD_PLANTIO
                                                                                                    && a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO
                                                                                                    && a.CD_ITENS_MEDICAO == item.CD_ITENS_MEDICAO).FirstOrDefault();
                    if (resultado != null)
                    {

                        this.eRespostaVariavelTexto.Text = resultado.TXT_VARIAVEL == "" ? (resultado.VLR_VARIAVEL).ToString("F", ci).Replace(",", ".") : resultado.TXT_VARIAVEL;


                        this.eRespostaLista.Text = resultado.VLR_VARIAVEL.ToString();

                        if (await this.salvarResposta(this.vPOSICAO.Value, null))
                        {
                            this.fcResponderProximo(null, false);
                        }
                    }
                }
            }
            // The first item hides the previous button. Otherwise the item at the previous index
            // decides. If that item is on level 1 or 5, previous is enabled. If that item is on
            // level 2 or 3 and the current item is on level 1, previous is hidden, so the first
            // tree item cannot step back into plot or stand items.
            if (vPOSICAO == 0)
            {
                this.btVarAnt.Text = string.Empty;
                this.btVarAnt.IsEnabled = false;
                this.btVarAnt.IsVisible = false;
            }
            else {
                SPP_OBJETIVOS_MEDICAO proximoItem = null;
                if ((this.vPOSICAO - 1) >= 0)
                {
                    proximoItem = lItens.ToList<SPP_OBJETIVOS_MEDICAO>()[this.vPOSICAO.Value - 1];
                }
                else {
                    return;
                }

                if (proximoItem.CD_NIVEL == 1 || proximoItem.CD_NIVEL == 5)
                {
                    this.btVarAnt.Text = AppResources.previous;
                    this.btVarAnt.IsEnabled = true;
                    if (!botoesDesabilitados)
                    {
                        this.btVarAnt.IsVisible = true;
                    }
                }

                else
                {
                    if (!botoesDesabilitados && proximoItem != null)
                    {
                        this.btVarAnt.Text = AppResources.previous;
                        this.btVarAnt.IsEnabled = true;
                        this.btVarAnt.IsVisible = true;
                    }

                    if (proximoItem.CD_NIVEL == 2 || proximoItem.CD_NIVEL == 3)
                    {
                        if (this.item.CD_NIVEL == 1)
                        {
                            this.btVarAnt.Text = string.Empty;
                            this.btVarAnt.IsEnabled = false;
                            this.btVarAnt.IsVisible = false;
                        }
                    }
                }
            }


            // The arrow buttons only appear on items of level 1 or 5. On other levels they are
            // hidden while the show/hide toolbar item is present.
            if (item.CD_NIVEL != 1 && item.CD_NIVEL != 5 && base.ToolbarItems.Contains(desabilitar))
            {
                this.btnBaixo.IsEnabled = false;
                this.btnBaixo.IsVisible = false;
                this.btnCima.IsEnabled = false;
                this.btnCima.IsVisible = false;
                this.btnDireita.IsEnabled = false;
                this.btnDireita.IsVisible = false;
                this.btnEsquerda.IsEnabled = false;
                this.btnEsquerda.IsVisible = false;
            }
            else if (item.CD_NIVEL == 1 || item.CD_NIVEL == 5)
            {
                if (!botoesDesabilitados)
                {
                    this.btnBaixo.IsEnabled = true;
                    this.btnBaixo.IsVisible = true;
                    this.btnCima.IsEnabled = true;
                    this.btnCima.IsVisible = true;
                    this.btnDireita.IsEnabled = true;
                    this.btnDireita.IsVisible = true;
                    this.btnEsquerda.IsEnabled = true;
                    this.btnEsquerda.IsVisible = true;
                }
            }

            // On the last item, Next stays available only when a tree anchor exists, because
            // moving on then wraps to the next tree. Without a tree anchor the button is emptied
            // and hidden.
            if ((this.vPOSICAO + 1) >= lItensCount)
            {
                if (vPosicaoArvore != null)
                {
                    this.btVarProx.Text = AppResources.next;
                    this.btVarProx.IsEnabled = true;
                    if (!botoesDesabilitados)
                    {
                        this.btVarProx.IsVisible = true;
                    }
                }
                else
                {
                    this.btVarProx.Text = string.Empty;
                    this.btVarProx.IsEnabled = false;
                    if (!botoesDesabilitados)
                    {
                        this.btVarProx.IsVisible = false;
                    }
                }
            }

            else if (lItens.ToArray()[this.vPOSICAO.Value + 1] != null)
            {
                this.btVarProx.Text = AppResources.next;
                this.btVarProx.IsEnabled = true;
                if (!botoesDesabilitados)
                {
                    this.btVarProx.IsVisible = true;
                }
            }

            else
            {
                this.btVarProx.Text = "";
                this.btVarProx.IsEnabled = false;
                if (!botoesDesabilitados)
                {
                    this.btVarProx.IsVisible = false;
                }
            }

            // On a finalized plot, input is disabled when this answer matches the last stored row.
            // Any exception, such as a plot with no rows, shows the no-more-collection message and
            // disables input as well.
            if (App.Respondendo.PARCELA.FLAG_FINALIZADO == "S")
            {
                try
                {
                    var valorAnteriro = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_MEDICAO_PARCELA == App.Respondendo.PARCELA.CD_MEDICAO_PARCELA
                                                                                    && a.CD_PARCELA == App.Respondendo.PARCELA.CD_PARCELA
                                                                                    && a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO
                                                                                    && a.CD_MEDICAO_PLANTIO == App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO).LastOrDefault();

                    if (resultado.GRUPO == valorAnteriro.GRUPO && resultado.NOMEITEMMEDICAO == valorAnteriro.NOMEITEMMEDICAO)
                    {
                        this.btVarProx.IsEnabled = false;
                        this.eRespostaLista.IsEnabled = false;
                        this.eRespostaVariavelTexto.IsEnabled = false;
                    }
                }
                catch (Exception e)
                {
                    this.DisplayAlert(AppResources.alert, AppResources.naoExisteMaisColeta, AppResources.ok);

                    this.btVarProx.IsEnabled = false;
                    this.eRespostaLista.IsEnabled = false;
                    this.eRespostaVariavelTexto.IsEnabled = false;
                }
            }

            // Names longer than 20 characters are cut to the first 20, in capitals, followed by
            // "..."; the full text is shown by tapping the label.
            this.lbDescricaoVar.Text = item.NOM_CHAVE.Length > 20 ? item.NOM_CHAVE.Substring(0, 20).ToUpper() + "..." : item.NOM_CHAVE.ToUpper();
            this.descricaoTexto = item.DCR_CHAVE;
            this.lbUnidade.Text = item.UNIDADE_MEDIDA == null ? "" : "/" + item.UNIDADE_MEDIDA;

            // Group codes and items of nature "N" get the numeric keyboard; other non-button items
            // get the text keyboard.
            if (item.FLAG_NATUREZA != "B")
            {
                this.eRespostaLista.Keyboard = item.FLAG_ORIGEM_ITEM_MEDICAO == "G" ? Keyboard.Numeric : (item.FLAG_NATUREZA == "N" ? Keyboard.Numeric : Keyboard.Text);
                this.eRespostaVariavelTexto.Keyboard = item.FLAG_ORIGEM_ITEM_MEDICAO == "G" ? Keyboard.Numeric : (item.FLAG_NATUREZA == "N" ? Keyboard.Numeric : Keyboard.Text);
            }

            if(item.FLAG_CUB_SEC_ALT == "S")
            {
                // The separator is changed on a copy, so the device culture stays as it is.
                ci = (CultureInfo)ci.Clone();
                // Section-height items with an empty entry are prefilled from the section
                // configuration for the current section number. An absolute value is used as
                // given. A relative value is a percentage of the total height: 25 with a total of
                // 20 gives 5.
                ci.NumberFormat.NumberDecimalSeparator = ".";
                var config = App.Database.Get<SPP_CONFIG_SECOES>().Where(a => a.CD_OBJETIVO_MEDICAO == App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO && a.NUM_SEQ == App.Respondendo.Secao).FirstOrDefault();
                if(config != null)
                {
                    this.eRespostaVariavelTexto.Text = this.eRespostaVariavelTexto.Text == "" ? (config.FLAG_RELATIVO == "N" ? (Convert.ToDouble(config.VLR_ALTURA, ci).ToString().Replace(",", ".")) : (Convert.ToDouble(this.ALTURA_CUB_MAX * Convert.ToDouble(config.VLR_ALTURA) / 100, ci).ToString())) : this.eRespostaVariavelTexto.Text;
                    this.eRespostaVariavelTexto.Text = this.eRespostaVariavelTexto.Text.Replace(",", ".").ToString();
                }
            }

            // Group items are answered either with buttons, for nature "B", or with the picker and
            // code box. Both are rebuilt for every item.
            if (item.FLAG_ORIGEM_ITEM_MEDICAO == "G")
            {
                this.conteudoBotoesLayout.Children.Clear();
                this.conteudoBotoes.Children.Clear();

                int col = 0;
                int lin = 0;

                var retListaAtributos = variaveisPageBO.getListaAtributos(item.CD_CHAVE);

                if (retListaAtributos.Count() > 0)
                {
                    this.pkListaValores.Items.Clear();
                    if(item.FLAG_NATUREZA == "B")
                    {
                        this.eRespostaLista.IsVisible = false;
                        this.pkListaValores.IsVisible = false;

                        // The attribute with code 0, and the first attribute otherwise, go
                        // straight into the vertical layout followed by the grid. The rest fill a
                        // three-column grid. Example, codes 1 to 5: code 1 goes to the layout and
                        // leaves the column at 1; codes 2 and 3 fill (1,0) and (2,0); codes 4 and
                        // 5 fill (0,1) and (1,1).
                        foreach (var retorno in retListaAtributos)
                        {
                            if (retorno.ID_COLETOR == 0)
                            {
                                var botaoQuatro2 = CriaBotao(retorno.ID_COLETOR.ToString(), retorno.NOM_GRUPO_ATRIBUTO);
                                if (resultado != null)
                                {
                                    botaoQuatro2.IsEnabled = App.Respondendo.PARCELA.FLAG_FINALIZADO != "S";
                                }
                                this.conteudoBotoesLayout.Children.Add(botaoQuatro2);
                                this.conteudoBotoesLayout.Children.Add(this.conteudoBotoes);
                            }
                            else
                            {
                                if (this.conteudoBotoesLayout.Children.Count == 0)
                                {
                                    var botaoQuatro = CriaBotao(retorno.ID_COLETOR.ToString(), retorno.NOM_GRUPO_ATRIBUTO);
                                    if (resultado != null)
                                    {
                                        botaoQuatro.IsEnabled = App.Respondendo.PARCELA.FLAG_FINALIZADO != "S";
                                    }
                                    this.conteudoBotoesLayout.Children.Add(botaoQuatro);
                                    this.conteudoBotoesLayout.Children.Add(this.conteudoBotoes);
                                }
                                else
                                {
                                    var auxButton = CriaBotao(retorno.ID_COLETOR.ToString(), retorno.NOM_GRUPO_ATRIBUTO);
                                    if (resultado != null)
                                    {
                                        auxButton.IsEnabled = App.Respondendo.PARCELA.FLAG_FINALIZADO != "S";
                                    }
                                    this.conteudoBotoes.Children.Add(auxButton, col, lin);
                                }
                                if (col == 2)
                                {
                                    col = 0;
                                    lin++;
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
                        // Entries use the "code - name" format that the code box and the selection
                        // handler match on.
                        foreach (var retorno in retListaAtributos)
                        {
                            this.pkListaValores.Items.Add(retorno.ID_COLETOR + " - " + retorno.NOM_GRUPO_ATRIBUTO);
                        }
                        this.eRespostaLista.IsVisible = true;
                        this.pkListaValores.IsVisible = true;
                    }
                    this.layoutTexto.IsVisible = false;
                    this.layoutLista.IsVisible = true;
                    // Marks the stored answer in the picker or among the buttons.
                    this.carregaValor();
                }
            }
            else
            {
                this.layoutTexto.IsVisible = true;
                this.layoutLista.IsVisible = false;
                this.conteudoBotoes.Children.Clear();
                this.conteudoBotoesLayout.Children.Clear();
            }

            this.lbFuste.Text = App.Respondendo.Fuste.ToString();

            // The item's NIVEL decides the headers: 3 shows the stand, 2 the plot, 4 and 1 the
            // position row, and 0 the position row with the section box.
            if (item.NIVEL == 3)
            {
                this._NIVELATUAL = 3;
                this.lbTalhao.IsVisible = true;
                this.lbParcela.IsVisible = false;
                this.stFilaArvoreFuste.IsVisible = false;
            }

            else if (this.item.NIVEL == 2)
            {
                this._NIVELATUAL = 2;
                this.lbTalhao.IsVisible = false;
                this.lbParcela.IsVisible = true;
                this.stFilaArvoreFuste.IsVisible = false;
            }
            else if (this.item.NIVEL == 4)
            {
                this._NIVELATUAL = 4;
                this.lbTalhao.IsVisible = false;
                this.lbParcela.IsVisible = false;
                this.stFilaArvoreFuste.IsVisible = true;
            }
            else if (this.item.NIVEL == 1)
            {
                this._NIVELATUAL = 1;
                if (!this.BIFURCADA)
                {
                    // For tree-level items at positions 2 to 4 of an unforked tree, the stem box
                    // is highlighted when the stem is not 1, and the tree box otherwise.
                    if (this.vPOSICAO == 2 || this.vPOSICAO == 3 || this.vPOSICAO == 4)
                    {
                        if (this.lbFuste.Text != "1")
                        {
                            this.stFuste.BackgroundColor = Color.FromHex("dbb573");
                            this.stArvore.BackgroundColor = Color.White;
                            this.stSecao.BackgroundColor = Color.White;
                        }
                        else
                        {
                            this.stArvore.BackgroundColor = Color.FromHex("dbb573");
                            this.stSecao.BackgroundColor = Color.White;
                            this.stFuste.BackgroundColor = Color.White;
                        }
                        this.stNroParcela.BackgroundColor = Color.White;
                    }
                }
                this.lbTalhao.IsVisible = false;
                this.lbParcela.IsVisible = false;
                this.stFuste.IsVisible = true;
                this.stNroParcela.IsVisible = true;
                this.stSecao.IsVisible = false;
                this.stFilaArvoreFuste.IsVisible = true;
            }
            else if (this.item.NIVEL == 0)
            {
                this._NIVELATUAL = 0;
                this.lbTalhao.IsVisible = false;
                this.lbParcela.IsVisible = false;
                this.stFuste.IsVisible = false;
                this.stNroParcela.IsVisible = false;
                this.stSecao.IsVisible = true;
                this.stSecao.BackgroundColor = Color.FromHex("dbb573");
                this.stFuste.BackgroundColor = Color.White;
                this.stArvore.BackgroundColor = Color.White;

                this.stFilaArvoreFuste.IsVisible = true;
            }
            this.lbNroParcela.Text = App.Respondendo.PARCELA.NRO_PARCELA.ToString();
            // Shown as tree over plot count, for example "3 / 10".
            this.lbArvore.Text = App.Respondendo.Arvore.ToString() + " / " + totalParcelas.ToString();
            this.lbSecao.Text = App.Respondendo.Secao.ToString();
            this.lbNroParcela.HorizontalTextAlignment = TextAlignment.Center;
            this.lbArvore.HorizontalTextAlignment = TextAlignment.Center;
            this.lbFuste.HorizontalTextAlignment = TextAlignment.Center;

            // The keyboard is opened only for editable non-button items on unfinished plots.
            if (item.FLAG_ORIGEM_ITEM_MEDICAO == "G" && item.FLAG_NATUREZA != "B" && App.Respondendo.PARCELA.FLAG_FINALIZADO != "S" && item.FLAG_READ_ONLY == "N")
            {
                this.eRespostaLista.ShowKeyboard();
            }
            else if (item.FLAG_ORIGEM_ITEM_MEDICAO == "V" && item.FLAG_NATUREZA != "B" && App.Respondendo.PARCELA.FLAG_FINALIZADO != "S" && item.FLAG_READ_ONLY == "N")
            {
                this.eRespostaVariavelTexto.ShowKeyboard();
            }
        }
        
        /// <summary>
        /// Builds the buttons, labels and input rows the constructor places in its layouts, and
        /// wires the navigation handlers. It must run before those layouts are built.
        /// </summary>
        private void criaLayout()
        {
            this.btVarProx = new Button
            {
                Text = "",
                BackgroundColor = Color.FromHex("51657E"),
                BorderRadius = 5,
                TextColor = Color.White,
                FontSize = 18,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MinimumHeightRequest = 60,
                FontAttributes = FontAttributes.Bold
            };
            this.btVarAnt = new Button
            {
                Text = "",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("89362c"),
                BorderRadius = 5,
                TextColor = Color.White,
                MinimumHeightRequest = 60,
                FontAttributes = FontAttributes.Bold
            };
            this.btVarProx.Clicked += BtVarProx_Clicked;
            this.btVarAnt.Clicked += BtVarAnt_Clicked;

            this.btnCima = new Button
            {
                Image = "arrowTop.png",
                BackgroundColor = Color.FromHex("#29009b"),
                TextColor = Color.White,
                BorderRadius = 5
            };
            this.btnCima.Clicked += BtnCima_Clicked;

            this.btnBaixo = new Button
            {
                Image = "arrowDown.png",
                BackgroundColor = Color.FromHex("#29009b"),
                TextColor = Color.White,
                BorderRadius = 5
            };
            this.btnBaixo.Clicked += BtnBaixo_Clicked;

            this.btnEsquerda = new Button
            {
                Image = "arrowLeft.png",
                BackgroundColor = Color.FromHex("5FA078"),
                FontSize = 14,
                TextColor = Color.White,
                BorderRadius = 5
            };
            this.btnEsquerda.Clicked += BtnEsquerda_Clicked;

            this.btnDireita = new Button
            {
                Image = "arrowRight.png",
                BackgroundColor = Color.FromHex("5FA078"),
                FontSize = 14,
                TextColor = Color.White,
                BorderRadius = 5
            };
            this.btnDireita.Clicked += BtnDireita_Clicked;

            this.btnConfigurarArea = new Button
            {
                BackgroundColor = Color.FromHex("5FA078"),
                FontSize = 16,
                TextColor = Color.White,
                BorderRadius = 5
            };
            

            this.layoutLista = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Children = { this.eRespostaLista, this.pkListaValores }
            };
            this.lbDescricaoVar = new Label
            {
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray,
                HeightRequest = heightLabel,
                HorizontalOptions = LayoutOptions.Start
            };
            // Tapping the item description opens its full text through OnLabelClicked.
            this.lbDescricaoVar.GestureRecognizers.Add(new TapGestureRecognizer((view) =>
            {
                OnLabelClicked();
            }));

            this.lbUnidade = new Label
            {
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray,
                HeightRequest = heightLabel,
                HorizontalOptions = LayoutOptions.End
            };

            this.lbNroParcela = new Label
            {
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            this.lbArvore = new Label
            {
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            this.lbFuste = new Label
            {
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            this.lbSecao = new Label
            {
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            this.lbTalhao = new Label
            {
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex("374E6F"),
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };

            this.lbParcela = new Label
            {
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex("9385D8"),
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };

            this.layoutTexto = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Children = { this.eRespostaVariavelTexto, this.lbUnidade }
            };

            // Shown inside a scroll view.
            this.lbUltimoValor = new Label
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
        /// Marks the stored answer whose code fcResponderProximo placed in the code box. With a
        /// picker, the matching entry is selected. With an empty box, the first entry matches, and
        /// selecting it writes that entry's code into the box.
        /// </summary>
        private void carregaValor()
        {
            string Item = this.pkListaValores.Items.FirstOrDefault(a => string.IsNullOrEmpty(this.eRespostaLista.Text) || a.StartsWith(this.eRespostaLista.Text + " - "));
            string busca = this.eRespostaLista.Text + " - ";

            if (Item != null && Item != "")
            {
                this.pkListaValores.SelectedIndex = this.pkListaValores.Items.IndexOf(Item);
            }
            else if (busca != null && busca != " - ")
            {
                // With buttons, spaces are removed so "3 - " becomes "3-" and matches "3-Name" but
                // not "30-Name". Only the first child of the layout is tested before the loop
                // stops. The grid buttons are then searched, and the first match is highlighted.
                int find = 0;
                foreach (Button botao in this.conteudoBotoesLayout.Children)
                {
                    busca = busca.Replace(" ", "");
                    if (botao.Text.StartsWith(busca))
                    {
                        botao.BackgroundColor = Color.FromHex("#5FA078");
                        find = 1;
                        break;
                    }
                    else
                    {
                        find = 1;
                        break;
                    }
                }

                if (find == 1)
                {
                    foreach (Button botaoAux in this.conteudoBotoes.Children)
                    {
                        busca = busca.Replace(" ", "");
                        if (botaoAux.Text.StartsWith(busca))
                        {
                            botaoAux.BackgroundColor = Color.FromHex("#5FA078");
                            break;
                        }
                    }
                }
                find = 0;
            }
            

            if (item.FLAG_ORIGEM_ITEM_MEDICAO == "G" && item.FLAG_NATUREZA != "B" && App.Respondendo.PARCELA.FLAG_FINALIZADO != "S" && item.FLAG_READ_ONLY == "N")
            {
                this.eRespostaLista.ShowKeyboard();
            }
            else if (item.FLAG_ORIGEM_ITEM_MEDICAO == "V" && item.FLAG_NATUREZA != "B" && App.Respondendo.PARCELA.FLAG_FINALIZADO != "S" && item.FLAG_READ_ONLY == "N")
            {
                this.eRespostaVariavelTexto.ShowKeyboard();
            }

        }

        /// <summary>
        /// Records the first index of each level in lItens. An anchor that is already set is kept,
        /// so a second call does not move it. With levels 3, 2, 1, 1, 0 in cubage, the stand anchor
        /// is 0, plot 1, tree 2 and section 4. The position ends at -1 so that the next item shown
        /// is index 0.
        /// </summary>
        public void refreshPosicao(bool prox = true)
        {
            this.vPOSICAO = 0;
            foreach (SPP_OBJETIVOS_MEDICAO item in lItens)
            {

                if (item.NIVEL == 2)
                {
                    if (this.vPosicaoParcela == null)
                    {
                        this.vPosicaoParcela = this.vPOSICAO;
                    }
                }

                if (item.NIVEL == 3)
                {
                    if (this.vPosicaoTalhao == null)
                    {
                        this.vPosicaoTalhao = this.vPOSICAO;
                    }
                }

                if (item.NIVEL == 4)
                {
                    if (this.vPosicaoFuste == null)
                    {
                        this.vPosicaoFuste = this.vPOSICAO;
                    }
                }

                if (item.NIVEL == 1)
                {
                    if (this.vPosicaoArvore == null)
                    {
                        this.vPosicaoArvore = this.vPOSICAO;
                    }
                }

                // Section anchors exist only in cubage measurements.
                if(App.Respondendo.MEDICAO.FLAG_CUBAGEM == "S" && item.NIVEL == 0)
                {
                    if(this.vPosicaoSecao == null)
                    {
                        this.vPosicaoSecao = this.vPOSICAO;
                    }
                }

                this.vPOSICAO = this.vPOSICAO + 1;
            }
            this.vPOSICAO = -1;
            if (prox)
            {
                this.fcResponderProximo();
            }
        }

        /// <summary>
        /// Turns dominant mode off through reloadListaMedicoes and stops listening for location
        /// updates. It then refreshes the plot-dependent toolbar texts and puts focus on the input
        /// for the current item.
        /// </summary>
        protected async override void OnAppearing()
        {
            reloadListaMedicoes();

            var locator = CrossGeolocator.Current;

            if (locator.IsListening)
            {
                await locator.StopListeningAsync();
            }

            base.OnAppearing();
            Current = this;

            var salvaIdMedicaoParcela = App.Respondendo.PARCELA.CD_MEDICAO_PARCELA;
            var salvaIdMedicao = App.Respondendo.MEDICAO.CD_MEDICAO;

            // The note item appears once the plot has any stored result.
            if (!base.ToolbarItems.Contains(btnDescricao))
            {
                if (App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_MEDICAO_PARCELA == salvaIdMedicaoParcela
                                                                        && a.CD_MEDICAO == salvaIdMedicao).FirstOrDefault() != null)
                {
                    base.ToolbarItems.Add(btnDescricao);
                }
            }
            this.salvaId = App.Respondendo.PARCELA.CD_MEDICAO_PARCELA;
            this.status = App.Respondendo.PARCELA;
            this.btnVisualizar.Text = AppResources.viewDominant + "(" + Convert.ToInt16(this.status.AREA_PARCELA / this.ValorFator).ToString() + ")";
            this.btnFoto.Icon = QuantidadeParcela() != 0 ? "btnTakePhoto.png" : "btnTakePhotoExclamtion.png";
            this.btnCalculoArea.Text = AppResources.calculateArea + "(" + App.Respondendo.PARCELA.AREA_PARCELA.ToString() + ")";


            if (item != null)
            {
                if (item.FLAG_ORIGEM_ITEM_MEDICAO == "G" && item.FLAG_NATUREZA != "B" && App.Respondendo.PARCELA.FLAG_FINALIZADO != "S" && item.FLAG_READ_ONLY == "N")
                {
                    this.eRespostaLista.Focus();
                }
                else if (item.FLAG_NATUREZA != "B" && App.Respondendo.PARCELA.FLAG_FINALIZADO != "S" && item.FLAG_READ_ONLY == "N")
                {
                    this.eRespostaVariavelTexto.Focus();
                }
            }

            // For non-cubage measurements, TIPO_ALTURA is set to false and then toggled, so the
            // page reappears with the height items included and the height icon on.
            if (App.Respondendo.MEDICAO.FLAG_CUBAGEM != "S")
            {
                App.Respondendo.TIPO_ALTURA = false;
                this.BtnAltura_Clicked(null, null);
            }
        }

        /// <summary>
        /// Always returns true, so back is handled here. An unfinished plot asks before leaving,
        /// while a finalized one leaves at once. The elapsed collection time is added to the plot
        /// and saved either way, even if the user stays: 120 seconds on top of 300 stored gives
        /// 420. The timer then restarts.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (this.status.FLAG_FINALIZADO != "S")
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await this.DisplayAlert(AppResources.alert, AppResources.plotFinalizeBack, AppResources.yes, AppResources.no))
                    {
                        await Navigation.PopAsync();

                    }
                });
            }
            else
            {

                this.Navigation.PopAsync();
            }

            final = DateTime.Now;
            TimeSpan diferenca = final - this.tempoInicial;
            var tempo = diferenca.TotalSeconds;
            try
            {
                App.Respondendo.PARCELA.QTD_TEMPO_COLETA = App.Respondendo.PARCELA.QTD_TEMPO_COLETA + tempo;
                App.Database.UpdateTable(App.Respondendo.PARCELA);
            }
            catch (Exception e)
            {
                this.DisplayAlert(AppResources.error, e.Message, AppResources.ok);
            }
            this.tempoInicial = DateTime.Now;
            return true;
        }

        /// <summary>
        /// Clears the shared grouped-result list that addResultadosListagem fills.
        /// </summary>
        protected override void OnDisappearing()
        {
            Current = null;
            ResultadosPage.retGrupo.Clear();
        }

        /// <summary>
        /// Counts device files whose path contains the plot's photo key followed by an optional
        /// "_", an optional single digit and ".jpg", ignoring case. "K.jpg", "K_2.jpg" and "K3.jpg"
        /// match a key K, and "K_12.jpg" does not. The pattern is not anchored, so the key may
        /// appear anywhere in the path.
        /// </summary>
        public int QuantidadeParcela()
        {
            var reg = new Regex(string.Concat(new object[]
            {
                App.Respondendo.MEDICAO.ID_PROJETO + App.Respondendo.MEDICAO.CD_TALHAO + App.Respondendo.PARCELA.NRO_PARCELA + App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO
            }).Replace(".", "") + "(_)?(\\d)?\\.jpg", RegexOptions.IgnoreCase);

            int CONT = 0;
            iDevice DeviceService;
            DeviceService = DependencyService.Get<iDevice>();

            foreach (ArquivoFoto elemento in DeviceService.GetFiles().Where(x => reg.IsMatch(x.Caminho)))
            {
                CONT++;
            }

            return CONT;
        }

        /// <summary>
        /// Button text uses the "code-name" form that salvarResposta parses and carregaValor
        /// matches, for example "4-Name".
        /// </summary>
        public Button CriaBotao(string id, string titulo)
        {
            Button botaoAux = new Button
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

            botaoAux.Clicked += BtnNovo_Clicked;

            return botaoAux;
        }

        /// <summary>
        /// Pressing an attribute button stores its code as the answer, since flagNext is false
        /// here, and moves on once the save is accepted.
        /// </summary>
        private async void BtnNovo_Clicked(object sender, System.EventArgs e)
        {
            if (!botoesDesabilitados)
            {
                this.btVarProx.IsVisible = true;
            }
            if(await this.salvarResposta(this.vPOSICAO.Value, (Button)sender))
            {
                this.conteudoBotoes.Children.Clear();
                this.conteudoBotoesLayout.Children.Clear();
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                this.fcResponderProximo(null, false);
                stopwatch.Stop();
            }
        }

        /// <summary>
        /// List cell showing the NOM_VARIAVEL of its bound item in white on a light background.
        /// </summary>
        public class ItemListaCell : ViewCell
        {
            public ItemListaCell()
            {
                var nameLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.White
                };
                nameLabel.SetBinding(Label.TextProperty, "NOM_VARIAVEL");

                StackLayout linha = new StackLayout
                {
                    Padding = new Thickness(0, 15, 0, 15),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    BackgroundColor = Color.FromHex("b9beff"),
                    Children =
                        {
                            nameLabel
                        }
                };
                View = linha;
            }
        }
    }
    }
