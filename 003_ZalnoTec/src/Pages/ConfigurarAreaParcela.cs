/*
 * Lets the user set the area of the current plot (App.Respondendo.PARCELA) in one of three ways
 * chosen by its FLAG_TIPO_TAMANHO: a typed area in square metres, a fixed size taken from an
 * operation picked in a list, or a radius from which a circular area is computed. The constructor
 * fills the shared grid with the matching builder (AreaLivre, AreaFixo or AreaCircular) and wires
 * the OK button to the matching click handler, so each builder and its handler share the same
 * entry or picker field. Each handler writes the area to SPP_MEDICOES_PARCELAS and mirrors it into
 * App.Respondendo.PARCELA. The free and circular paths also store a result row through
 * salvarResultado, while the fixed path rewrites existing SPP_RESULTADOS2 rows; after a successful
 * save the modal page closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Globalization;
using ZalnoTec.Model;
using ZalnoTec.BO;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using XLabs.Forms.Controls;
using Xamarin.Forms.Maps;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using static Xamarin.Forms.Grid;
using Plugin.Media;
using OxyPlot;
using Acr.UserDialogs;
using Newtonsoft.Json;
using ZalnoTec.Resx;

namespace ZalnoTec.Pages
{
    public class ConfigurarAreaParcela : PagePadrao
    {
        /// <summary>
        /// grid is the one grid every builder fills in row 0, and each builder returns it, so
        /// areaConfig ends up as the same instance.
        /// </summary>
        private Grid areaConfig, grid;
        private Button btnOk;
        /// <summary>
        /// areaTexto belongs to the circular layout and areaEntry to the free layout; only the one
        /// created by the chosen builder is non-null.
        /// </summary>
        private Entry areaTexto, areaEntry;
        /// <summary>
        /// raio holds the radius parsed on the circular OK click and area holds the circle area
        /// computed from it.
        /// </summary>
        private double area, raio;
        /// <summary>
        /// Loaded once in the constructor before any builder runs, because AreaCircular and
        /// AreaLivre read it to name their input field.
        /// </summary>
        private List<SPP_FORMA_TAMANHO> listaParcelasTamanho;

        private Label labelArea, TituloPrincipal, NomeVariavel, UnidadeRecebida, labelUnidadeQuadrada, Info;
        private Picker picker;
        StackLayout titulo1, conteudo;
        private VariaveisPageBO variaveisPageBO;

        public ConfigurarAreaParcela()
        {
            var colorName = new Color(r: 0, g: 0, b: 128, a: 0.1);

            // Reads the plot from shared app state, so App.Respondendo.PARCELA must be set before
            // this page is constructed.
            SPP_MEDICOES_PARCELAS parcela = App.Respondendo.PARCELA;
            listaParcelasTamanho = App.Database.Get<SPP_FORMA_TAMANHO>().ToList();
            
            grid = new Grid
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };
            grid.HorizontalOptions = LayoutOptions.FillAndExpand;
            // Only the first row and column get explicit Auto sizes; later Children.Add calls
            // place views in column 2 and row 1 as well.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            btnOk = new Button{
                Text = AppResources.ok,
                BackgroundColor = Color.FromHex("#6E9DDF"),
                FontSize = 16,
                TextColor = Color.White,
                BorderRadius = 2,
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };

            TituloPrincipal = new Label
            {
                TextColor = Color.FromHex("#FFFFFF"),
                FontSize = 20,
                Text = AppResources.R_Circular,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            NomeVariavel = new Label
            {
                FontSize = 20,
                HorizontalOptions = LayoutOptions.CenterAndExpand    
            };
            UnidadeRecebida = new Label
            {
                Text = AppResources.M,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            labelUnidadeQuadrada = new Label
            {
                Text = AppResources.Mquad,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.End
            };
            labelArea = new Label
            {
                Text = AppResources.area,
                FontSize = 20,
                WidthRequest = 50,
                HorizontalOptions = LayoutOptions.Fill
            };
            // This second assignment replaces the label built above before anything uses it;
            // AreaFixo and AreaLivre then overwrite its text, while the circular layout keeps
            // R_Circular.
            TituloPrincipal = new Label
            {
                TextColor = Color.FromHex("#FFFFFF"),
                FontSize = 20,
                Text = AppResources.R_Circular,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // Shows the name of the selected operation in the fixed layout and stays empty in the
            // other two.
            Info = new Label
            {
                Text = string.Empty
            };
            
            Grid gridResult = new Grid();


            // "L", "F" and "R" select the free, fixed and circular layouts; each branch sets both
            // the layout and the click handler together.
            if (parcela.FLAG_TIPO_TAMANHO == "L") //// livre 
            {
                areaConfig = AreaLivre();
                btnOk.Clicked += BotaoClickedLivre;
            }
            if (parcela.FLAG_TIPO_TAMANHO == "F") //// fixo
            {
                areaConfig = AreaFixo(parcela.CD_MEDICAO);
                btnOk.Clicked += BotaoClickedFixo;
            }
            if (parcela.FLAG_TIPO_TAMANHO == "R") ////circular
            {
                areaConfig = AreaCircular();
                btnOk.Clicked += BotaoClickedCircular;
            }

            // Puts OK in row 1 under the unit label, below the input row built by the builder.
            areaConfig.Children.Add(btnOk, 2, 1);

            gridResult.Children.Add(TituloPrincipal);
            StackLayout titulo1 = new StackLayout
            {
                BackgroundColor = Color.FromHex("#6E9DDF"),
                Children =
                {
                    gridResult,
                }
            };
            conteudo = new StackLayout
            {
                BackgroundColor = colorName,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,

                Children =  {titulo1,
                     areaConfig,/// depende da classe a ser visualizada "fixo" "circular" ou "livre"
                }
            };

            StackLayout layoutSuperior = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Padding = 20,
                Children =  {conteudo,
                     Info,
               }
            };

            // Hides the inherited eBusca view, which this page does not use.
            eBusca.IsVisible = false;

            // Hands the finished layout to the base page with the plot-area title.
            setConteudo(AppResources.plotArea, layoutSuperior);
        }

        /// <summary>
        /// Returning true consumes the hardware back press; the save handlers also call this method
        /// to close the modal page after saving.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopModalAsync(true);
            return true;
        }

        protected override void OnDisappearing()
        {
        }

        /// <summary>
        /// Preselects an operation in the picker: first the one recorded in an existing result row
        /// for this plot, otherwise the default operation for the measurement's objective and
        /// prescription.
        /// </summary>
        private void loadOperacaoSelected()
        {
            Info.Text = string.Empty;
            picker.SelectedItem = null;

            // Takes the first result row matching both the plot code and the measurement-plot code
            // of the current plot.
            SPP_RESULTADOS2 res2 = App.Database.Get<SPP_RESULTADOS2>().Where(x => x.CD_PARCELA == App.Respondendo.PARCELA.CD_PARCELA && x.CD_MEDICAO_PARCELA == App.Respondendo.PARCELA.CD_MEDICAO_PARCELA).FirstOrDefault();

            SPP_OPERACOES operacao = null;

            if (res2 != null)
            {
                // The operation must match both the operation code and the plot size code stored
                // in that result row.
                operacao = App.Database.Get<SPP_OPERACOES>().Where(x => x.CD_OPERACAO == res2.CD_OPERACAO && 
                x.CD_TAMANHO_PARCELA == res2.CD_TAMANHO_PARCELA).FirstOrDefault();
            }

            if (operacao == null)
            {
                // Fallback used when no result row exists or its operation is not found.
                operacao = getVaraveisBO().getOperacaoParcelaPadrao(App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO, App.Respondendo.MEDICAO.CD_PRESCRICAO);
            }
            
            if (operacao != null)
            {
                Info.Text = operacao.NOM_OPERACAO;
                // Selecting by name works only because AreaFixo has already filled the picker with
                // operation names before calling this method.
                picker.SelectedItem = operacao.NOM_OPERACAO;
            }
        }

        /// <summary>
        /// Builds the fixed layout: a picker of the operations whose prescription matches the given
        /// measurement, placed between the area label and the square-metre unit.
        /// </summary>
        public Grid AreaFixo(int CdMedicao)
        {

            TituloPrincipal.Text = AppResources.F_Fixo;
            picker = new Picker
            {
                BackgroundColor = Color.FromHex("F0F0F0"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 300,
                FontSize = 16,

            };
            picker.SelectedIndexChanged += SelectedIndexChanged;
            StackLayout pickerLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 200,
                Children =  {
                picker
            }
            };

            // Joins measurements to operations on prescription code and keeps only rows for the
            // given measurement code, so the list holds every operation of that measurement's
            // prescription.
            String cmd = "select op.* from\r\n" +
                                "                                    spp_medicoes med\r\n" +
                                "                                    join spp_operacoes op\r\n" +
                                "                                    on op.cd_prescricao = med.cd_prescricao\r\n" +
                                "                                    where med.cd_medicao = " + CdMedicao.ToString(); ;
            List<SPP_OPERACOES> listaO = App.Database.ExecuteEscalar<SPP_OPERACOES>(cmd);

            foreach (SPP_OPERACOES operac in listaO)
            {
                picker.Items.Add(operac.NOM_OPERACAO);
            }
            
            grid.Children.Add(labelArea, 0, 0);
            grid.Children.Add(pickerLayout, 1, 0);
            grid.Children.Add(labelUnidadeQuadrada, 2, 0);
            
            // Preselection runs only when there is at least one operation to pick.
            if (listaO.Count > 0){loadOperacaoSelected();}///Recupera a operação no campo

            return grid;
        }

        /// <summary>
        /// Builds the circular layout: variable name, a numeric radius entry and the metre unit.
        /// </summary>
        public Grid AreaCircular()
        {
            string v = AppResources.texto;
            // The last "R" entry found sets the field name; with none, the resource text
            // AppResources.texto stays.
            foreach (SPP_FORMA_TAMANHO x in listaParcelasTamanho)

            {
                if (x.FLAG_TIPO_TAMANHO == "R")
                {
                    v = x.NOM_VARIAVEL.ToString();
                }
            }

            NomeVariavel.Text = v;

            areaTexto = new Entry
            {
                WidthRequest = 100,
                Keyboard = Keyboard.Numeric,
                BackgroundColor = Color.FromHex("F0F0F0"),
                FontSize = 20,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };
            
            grid.Children.Add(NomeVariavel, 0, 0);
            grid.Children.Add(areaTexto, 1, 0);
            grid.Children.Add(UnidadeRecebida, 2, 0);
            return grid;
        }

        /// <summary>
        /// Builds the free layout: variable name, a numeric area entry and the square-metre unit.
        /// </summary>
        public Grid AreaLivre()
        {

            TituloPrincipal.Text = AppResources.L_Livre;
            string v = "texto";   
            // The last "L" entry found sets the field name; with none, the literal "texto" stays.
            foreach(SPP_FORMA_TAMANHO x in listaParcelasTamanho)
                
            {
                if (x.FLAG_TIPO_TAMANHO == "L")
                {
                    v = x.NOM_VARIAVEL.ToString();
                }
            }

            NomeVariavel.Text = v;

            areaEntry = new Entry
            {
                Keyboard = Keyboard.Numeric,
                BackgroundColor = Color.FromHex("F0F0F0"),
                FontSize = 20,
                WidthRequest = 100,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            grid.Children.Add(NomeVariavel, 0, 0);
            grid.Children.Add(areaEntry, 1, 0);
            grid.Children.Add(labelUnidadeQuadrada, 2, 0);

            return grid;
        }

        /// <summary>
        /// Saves the typed area: updates the plot row, updates the in-memory plot, stores a result
        /// row, then closes the page.
        /// </summary>
        private void BotaoClickedLivre(object sender, EventArgs e)
        {
            // labelArea is reused here only to carry the typed text into the conversions below.
            labelArea.Text = areaEntry.Text;
            SPP_MEDICOES_PARCELAS parcela = App.Respondendo.PARCELA;
            try
            {
            // Convert.ToDecimal parses in the current culture and the value is written with the
            // invariant culture, so the SQL always uses a dot; in a comma culture "12,5" becomes
            // 12.5 and is written as "12.5". Text that does not parse jumps to the catch before
            // anything is written.
            String cmd =
                          "update SPP_MEDICOES_PARCELAS set" +
                          " AREA_PARCELA = " + Convert.ToDecimal(labelArea.Text).ToString(CultureInfo.InvariantCulture) +
                          " where SPP_MEDICOES_PARCELAS.CD_MEDICAO_PARCELA= " + parcela.CD_MEDICAO_PARCELA.ToString() +
                          " and  SPP_MEDICOES_PARCELAS.CD_MEDICAO=" + App.Respondendo.MEDICAO.CD_MEDICAO.ToString();

            // The in-memory plot is updated before the database command runs.
            App.Respondendo.PARCELA.AREA_PARCELA = Convert.ToDecimal(labelArea.Text);

            App.Database.ExecuteEscalar<Model.SPP_MEDICOES_PARCELAS>(cmd);
                // salvarResultado catches its own errors and shows its own alert, so a failure
                // there does not stop the success message or the closing of the page.
                salvarResultado(Convert.ToDouble(labelArea.Text));

                DisplayAlert(AppResources.success, AppResources.dataSavedSuccess, AppResources.ok);

                OnBackButtonPressed();
            }
            catch
            {
                DisplayAlert(AppResources.error, AppResources.errorOccurred, AppResources.ok);
            }
        }

        /// <summary>
        /// Saves the fixed size: takes the picked operation's size code and size, writes them to
        /// the stored plot row and to the plot's result rows, then closes the page.
        /// </summary>
        private void BotaoClickedFixo(object sender, EventArgs e)
        {
            try
            {
                // SelectedIndex is -1 when nothing is picked, and the catch below reports it.
                string NOM_OPERACAO = picker.Items[picker.SelectedIndex].ToString();

                // Looks the operation up by name only and takes the first match.
                SPP_OPERACOES operacao = App.Database.Get<SPP_OPERACOES>().Where(x => x.NOM_OPERACAO == NOM_OPERACAO).FirstOrDefault();
                SPP_MEDICOES_PARCELAS parcela = App.Respondendo.PARCELA;
                // First() throws into the catch if the plot row is not in the database.
                SPP_MEDICOES_PARCELAS parcelas = App.Database.Get<SPP_MEDICOES_PARCELAS>().Where(a => a.CD_MEDICAO_PARCELA == parcela.CD_MEDICAO_PARCELA).First();

                // The size code is stored in app state as well as on the plot row, and the
                // app-state value is what goes into the results update below.
                App.Respondendo.CD_TAMANHO_PARCELA = operacao.CD_TAMANHO_PARCELA;
                parcelas.CD_TAMANHO_PARCELA = operacao.CD_TAMANHO_PARCELA;
                parcelas.AREA_PARCELA = Convert.ToDecimal(operacao.NUM_TAMANHO_PARCELA);

                // Rewrites size code and operation on every result row of this measurement and
                // plot.
                String cmdRes2 = "update SPP_RESULTADOS2 set " +
                    "CD_TAMANHO_PARCELA="+App.Respondendo.CD_TAMANHO_PARCELA+", "+
                    "CD_OPERACAO=" + operacao.CD_OPERACAO +   
                               " where SPP_RESULTADOS2.CD_MEDICAO=" + parcelas.CD_MEDICAO.ToString() +
                               " and  SPP_RESULTADOS2.CD_PARCELA=" + parcela.CD_PARCELA.ToString();

                // The plot row is saved before the results update; an exception in the second step
                // leaves the first one written.
                App.Database.UpdateTable<SPP_MEDICOES_PARCELAS>(parcelas);
                App.Database.ExecuteEscalar<SPP_RESULTADOS2>(cmdRes2);
                App.Respondendo.PARCELA.AREA_PARCELA = Convert.ToDecimal(operacao.NUM_TAMANHO_PARCELA);
                DisplayAlert(AppResources.success, AppResources.dataSavedSuccess, AppResources.ok);

                OnBackButtonPressed();
            }
            catch
            {
                DisplayAlert(AppResources.error, AppResources.errorOccurred, AppResources.ok);
            }

        }

        /// <summary>
        /// Builds and saves a new result row for the current plot from the measurement and plot in
        /// App.Respondendo, storing valor as the variable value; any exception is shown as an alert
        /// with its message.
        /// </summary>
        public void salvarResultado(double valor)
        {
            try
            {
                // The variable code comes from the sequence-1 size entry for the plot's flag; if
                // none exists the next dereference throws and the catch reports it.
                SPP_FORMA_TAMANHO formatamanho = App.Database.Get<SPP_FORMA_TAMANHO>()
                    .Where(a => a.FLAG_TIPO_TAMANHO == App.Respondendo.PARCELA.FLAG_TIPO_TAMANHO && a.NUM_SEQUENCIA == 1).FirstOrDefault();
                SPP_RESULTADOS2 res = new SPP_RESULTADOS2();

                res.CD_PLANTIO = App.Respondendo.MEDICAO.CD_PLANTIO;
                res.CD_OBJETIVO_MEDICAO = App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO;



                res.ID_REGIAO = App.Respondendo.MEDICAO.ID_REGIAO;
                res.ID_PROJETO = App.Respondendo.MEDICAO.ID_PROJETO;
                res.NRO_PARCELA = App.Respondendo.PARCELA.NRO_PARCELA;

                res.CD_TALHAO = App.Respondendo.MEDICAO.CD_TALHAO;
                res.FLAG_ORIGEM_ITEM_MEDICAO = "V";
                res.CD_CHAVE = formatamanho.CD_VARIAVEL;
                res.CD_MEDICAO = App.Respondendo.MEDICAO.CD_MEDICAO;
                res.CD_MEDICAO_PLANTIO = App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO;
                res.CD_USUARIO = App.usuarioLogado.cdUsuario;
                res.CD_PARCELA = App.Respondendo.PARCELA.CD_PARCELA;
                res.CD_MEDICAO_PARCELA = App.Respondendo.PARCELA.CD_MEDICAO_PARCELA;
                res.CORD_X = App.Respondendo.PARCELA.COORD_X;
                res.CORD_Y = App.Respondendo.PARCELA.COORD_Y;
                // Level is always 2 for these rows.
                res.CD_NIVEL = 2;
                // Stores 0 when no operation is set in app state.
                res.CD_OPERACAO = App.Respondendo.CD_OPERACAO.HasValue ? App.Respondendo.CD_OPERACAO.Value : 0;
                res.CD_FORNECEDOR = App.Respondendo.MEDICAO.CD_FORNECEDOR;
                res.CD_UNIDADE_GESTAO = App.Respondendo.MEDICAO.CD_UNIDADE_GESTAO;
                res.ManagementUnit = App.Respondendo.MEDICAO.CD_UNIDADE_GESTAO.ToString();
                // Uses the device's local time as the measurement date.
                res.DATA_MEDICAO = DateTime.Now;
                res.VLR_VARIAVEL = valor;
                res.FINALIZADO = STATUS_APONTAMENTO.naoFinalizado;
                App.Database.Save(res);
            }
            catch (Exception e)
            {
                DisplayAlert(AppResources.error, e.Message, AppResources.ok);
            }
        }



        /// <summary>
        /// Computes a circle area from the typed radius, saves the radius as a result and the
        /// rounded area on the plot; the button text decides between saving and resetting.
        /// </summary>
        private void BotaoClickedCircular(object sender, EventArgs e)
        {
            Grid grid = new Grid();
          
            try
            {
                // A null or non-numeric radius lands here: the empty-field alert shows and nothing
                // is computed or saved.
                raio = Convert.ToDouble(areaTexto.Text.ToString());
            }
            catch (Exception)
            {
                DisplayAlert(AppResources.error, AppResources.empatyFieldError, AppResources.ok);
                return;
            }

            // For a radius of 5 this gives 25 × π ≈ 78.54 m², shown as "78.54" and stored rounded
            // as 79.
            area = (raio * raio) * Math.PI;


            // The radius, not the area, is stored as the result value, and this runs before the
            // button-text check.
            salvarResultado(raio);//// salvar resultado do raio
            labelArea.Text = AppResources.area;
            labelArea.Text += area.ToString("0.00") + AppResources.Mquad;

            grid.Children.Add(labelArea);
            labelArea.HorizontalOptions = LayoutOptions.StartAndExpand;

            labelUnidadeQuadrada.HorizontalOptions = LayoutOptions.Start;

            // The button text acts as state: OK means save, any other text means the field is
            // reset for new input.
            if (btnOk.Text == AppResources.ok)
            {
                btnOk.Text = AppResources.limpar;
                areaTexto.IsEnabled = false;

                labelArea.IsVisible = true;
                labelUnidadeQuadrada.IsVisible = true;
                conteudo.Children.Add(grid);

                SPP_MEDICOES_PARCELAS parcela = App.Respondendo.PARCELA;
                // Math.Round leaves a whole number, so the decimal string has no separator
                // whatever the culture; 78.54 is written as 79.
                String cmd =
                              "update SPP_MEDICOES_PARCELAS set" +
                              " AREA_PARCELA= " + Convert.ToDecimal(Math.Round(area)).ToString() +
                              " where SPP_MEDICOES_PARCELAS.CD_MEDICAO_PARCELA= " + parcela.CD_MEDICAO_PARCELA.ToString() +
                              " and  SPP_MEDICOES_PARCELAS.CD_MEDICAO=" + App.Respondendo.MEDICAO.CD_MEDICAO.ToString();
                try
                {

                    App.Database.ExecuteEscalar<Model.SPP_MEDICOES_PARCELAS>(cmd);
                    App.Respondendo.PARCELA.AREA_PARCELA = Convert.ToDecimal(Math.Round(area));
                    DisplayAlert(AppResources.success, AppResources.dataSavedSuccess, AppResources.ok);
                    // On success the page closes right after the alert.
                    OnBackButtonPressed();

                }
                catch
                {
                    DisplayAlert(AppResources.error, AppResources.errorOccurred, AppResources.ok);
                }
            }
            else
            {
                // Reset branch: hides the result labels, restores OK and clears and re-enables the
                // radius entry.
                labelUnidadeQuadrada.IsVisible = false;
                labelArea.IsVisible = false;
                btnOk.Text = AppResources.ok;
                areaTexto.IsEnabled = true;
                areaTexto.Text = "";
            }
        }

        /// <summary>
        /// Shows the name of the newly picked operation in the Info label.
        /// </summary>
        private void SelectedIndexChanged(object sender, EventArgs e)
        {
            Info.Text = getOperacaoSelected().NOM_OPERACAO;
        }

        private SPP_OPERACOES getOperacaoSelected()
        {
            try
            {
                // Maps the picked name to the first operation with that name; a SelectedIndex of
                // -1 throws, the alert shows and null is returned.
                return App.Database.Get<SPP_OPERACOES>().Where(x => x.NOM_OPERACAO == picker.Items[picker.SelectedIndex].ToString()).FirstOrDefault();
            }
            catch (Exception error)
            {
                DisplayAlert(AppResources.error, error.Message, AppResources.ok);
            }
            return null;
        }

        /// <summary>
        /// Creates the VariaveisPageBO on first use and returns the same instance afterwards.
        /// </summary>
        private VariaveisPageBO getVaraveisBO()
        {
            if (variaveisPageBO == null)
            {
                variaveisPageBO = new VariaveisPageBO();
            }
            return variaveisPageBO;
        }
    }
}
