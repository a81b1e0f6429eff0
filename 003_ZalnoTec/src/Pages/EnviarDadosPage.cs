/*
 * Lists the plots whose measurements are waiting to be sent, and posts the unsent results and
 * images to the hub, one package per management unit. ReSyncList fills the static lsParecelas
 * collection that the list view and its cells read. A click on the send button subscribes the
 * hub's success and error events and opens a loading modal. EnviarDadosAsync then builds and posts
 * a package for each unit. Each success callback marks that unit's images and results as sent and
 * counts the reply. When countEnviado reaches countEnviar, the modal closes, the menu reloads and
 * the page pops; an error callback shows the message and closes the modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Xamarin.Forms;
using ZalnoTec.BO;
using ZalnoTec.Dependencias;
using ZalnoTec.WS;
using System.Data;
using ZalnoTec.Resx;
using ZalnoTec.Custom;
using static ZalnoTec.Pages.EnviarDadosPage;
using ZalnoTec.Class;
using Xamarin.Forms.Maps;
using ZalnoTec.Model;
using Acr.UserDialogs;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace ZalnoTec.Pages
{
    /// <summary>
    /// Page whose content is a vertical stack with the plot list, plus the send button that
    /// ReSyncList adds.
    /// </summary>
    public class EnviarDadosPage : PagePadrao
    {
        /// <summary>
        /// Holds the list view and, once ReSyncList has run, the send button below it.
        /// </summary>
        private StackLayout conteudo;
        private View load;
        private ListView listaVParcelas = new ListView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
        public static List<ZalnoTec.Model.SPP_RESULTADOS2> lsResultados;
        private iPreferenciasLocais prefLocal = DependencyService.Get<iPreferenciasLocais>();
        /// <summary>
        /// Success callbacks received during the current send; each click resets it to zero.
        /// </summary>
        private int countEnviado;
        private int countEnviar;
        /// <summary>
        /// Value written to ENVIADO and FLAG_ENVIADO. Unsent images are found by ENVIADO being null
        /// or 'N', so after this value is written an image is no longer picked up.
        /// </summary>
        private const string statusEnviado = "S";
        /// <summary>
        /// Ids of the images packed into a posted package; only these are marked as sent.
        /// </summary>
        private List<int> imagensEnviadas = new List<int>();
        /// <summary>
        /// Created on first use by getBO and reused afterwards.
        /// </summary>
        private EnviarDadosPageBO enviarDadosPageBO;


        /// <summary>
        /// Row template with a 30-unit image column bound to imgChk and a star column with labelled
        /// parcel, area and objective texts. The row height is 120.
        /// </summary>
        public class ListViewWithCheckBox : ViewCell
        {
            Grid grid = new Grid();
            public ListViewWithCheckBox()
            {
                Image img = new Image { VerticalOptions = LayoutOptions.CenterAndExpand};
                grid.HeightRequest = 60;
                grid.RowDefinitions.Add(new RowDefinition()
                {
                    Height = GridLength.Auto
                });

                grid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(30, GridUnitType.Absolute)
                });
                grid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(150, GridUnitType.Star)
                });
                img.SetBinding(Image.SourceProperty, new Binding("imgChk"));

                Label label = new Label { HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold };
                label.SetBinding(Label.TextProperty, new Binding("LINHA1"));

                Label label1 = new Label { HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold };
                label1.SetBinding(Label.TextProperty, new Binding("LINHAtalhao"));

                Label label2 = new Label { HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold };
                label2.SetBinding(Label.TextProperty, new Binding("LINHAObjetivo"));

                StackLayout stack1 = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = 0
                    , Margin=0, HeightRequest=120};
                stack1.Children.Add(new Label { FontSize = 9, Text = AppResources.parcela, Margin=0 });
                stack1.Children.Add(label);
                stack1.Children.Add(new Label { FontSize = 9, Text = AppResources.area, Margin=0 });
                stack1.Children.Add(label1);
                stack1.Children.Add(label2);

                Height = 120;
                grid.Padding = 0;
                grid.Margin = 0;
                grid.Children.Add(img, 0, 0);
                grid.Children.Add(stack1, 1, 0);

                View = grid;
            }

            /// <summary>
            /// Hands the bound item to the grid, then colours the row by its position in the static
            /// lsParecelas: even positions are white and odd ones light green. A selected plot is
            /// light blue instead; for example, index 3 gives e5ffc2 unless selecionada is true.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                if (BindingContext != null)
                    View.BindingContext = BindingContext;

                var data = (SPP_MEDICOES_PARCELAS)BindingContext;

                base.OnBindingContextChanged();

                // IndexOf returns -1 for an item that is not in the list. In C# -1 % 2 is -1, not
                // 0, so such a row gets the odd-row colour.
                if (lsParecelas.Count > 0)
                {
                    int i = lsParecelas.IndexOf(data);

                    grid.BackgroundColor = i % 2 == 0 ? Color.FromHex("ffffff") : Color.FromHex("e5ffc2");
                    if (data != null)
                    {
                        grid.BackgroundColor = data.selecionada ? Color.FromHex("d6f2fb") : grid.BackgroundColor;
                    }
                }
            }
        }

        public Button btnEnviar;

        /// <summary>
        /// Returns the single BO instance of this page and creates it when it is not there yet.
        /// </summary>
        private EnviarDadosPageBO getBO()
        {
            if (DratevikExtend.isEmptyOrNull(enviarDadosPageBO))
            {
                enviarDadosPageBO = new EnviarDadosPageBO();
            }
            return enviarDadosPageBO;
        }

        /// <summary>
        /// Static, so every instance of this page and every row cell share one collection. The
        /// cells use it to find their row index.
        /// </summary>
        public static ObservableCollection<ZalnoTec.Model.SPP_MEDICOES_PARCELAS> lsParecelas = new ObservableCollection<ZalnoTec.Model.SPP_MEDICOES_PARCELAS>();
        /// <summary>
        /// Builds the list, the send button and the layout. Data is loaded later by OnAppearing and
        /// pull-to-refresh through ReSyncList.
        /// </summary>
        public EnviarDadosPage()
        {
            listaVParcelas.BeginRefresh();

            this.BackgroundColor = Color.White;

            listaVParcelas = new ListView();
            listaVParcelas.HasUnevenRows = true;
            listaVParcelas.ItemsSource = lsParecelas;
            listaVParcelas.ItemTemplate = new DataTemplate(typeof(ListViewWithCheckBox));

            // Pull-to-refresh reloads the list. ReSyncList calls EndRefresh only when there are
            // plots.
            listaVParcelas.Refreshing += async (sender, e) =>
            {
                ReSyncList();
            };


            btnEnviar = new Button { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End, BorderRadius = 10 };
            btnEnviar.BackgroundColor = Color.FromHex("f4af69");
            btnEnviar.TextColor = Color.White;

            btnEnviar.Text = AppResources.sendMeasurements;
            // The click handler awaits the whole send setup so that errors show up in
            // onClickBtnEnviarAsync's flow.
            btnEnviar.Clicked += async (sender, e) =>
            {
                await onClickBtnEnviarAsync(sender, e);
            };

            load = new LoadingPage().Content;

            conteudo = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            conteudo.Padding = new Thickness(10,10);
            conteudo.Children.Add(listaVParcelas);

            // Uses the PagePadrao layout with the send title and hides its search box on this
            // page.
            setConteudo(AppResources.sendMeasurements, conteudo);
            eBusca.IsVisible = false;

        }


        /// <summary>
        /// Disables the button for the duration of the send; only ReSyncList enables it again, and
        /// only when there are plots. Subscribing comes before the post so that the hub's
        /// completion and error events have handlers when enviarDados raises them.
        /// </summary>
        private async Task onClickBtnEnviarAsync(object sender, EventArgs e)
        {
            ((Button)sender).IsEnabled = false;
            countEnviado = 0;

            iWSHub webServiceHUB = DependencyService.Get<iWSHub>();
            webServiceHUB.resetHandlers(WSHandler.onPostResultadoError);
            webServiceHUB.resetHandlers(WSHandler.onPostResultadoCompleted);

            // The unit comes back as the ManagementUnit string of the event's dados;
            // EnviarDadosAsync sets that string from the unit number, so Convert.ToInt32 turns it
            // back into the number.
            webServiceHUB.onPostResultadoCompleted += async (s1, e1) => { await onPostSuccessAsync(Convert.ToInt32(((ConfigArgs)e1).dados.ManagementUnit)); };
            webServiceHUB.onPostResultadoError += async (s1, e1) => { await onPostErrorAsync(e1); };
            // The loading modal is pushed before sending. It is popped by EnviarDadosAsync when
            // nothing was posted or an exception occurs, or else by a callback.
            await Navigation.PushModalAsync(new LoadingPage());
            await EnviarDadosAsync(webServiceHUB);
        }

        /// <summary>
        /// Builds a reference key by joining region, project, stand, plot, measurement time, row,
        /// tree, stem, section, origin flag and key with no separators. The time is written as a
        /// fixed 14 digits: day, month, four-digit year, then 24-hour hours, minutes and seconds. A
        /// null nullable number adds nothing to the text.
        /// </summary>
        private string getRefBoletimSilvDispositivo(SPP_RESULTADOS2 resultado)
        {
            var refBoletimSilvDispostivo = new StringBuilder();
            refBoletimSilvDispostivo.Append(resultado.ID_REGIAO);
            refBoletimSilvDispostivo.Append(resultado.ID_PROJETO);
            refBoletimSilvDispostivo.Append(resultado.CD_TALHAO);
            refBoletimSilvDispostivo.Append(resultado.NRO_PARCELA);
            refBoletimSilvDispostivo.Append(resultado.DATA_MEDICAO.ToString("ddMMyyyyHHmmss"));
            refBoletimSilvDispostivo.Append(resultado.NUM_FILA);
            refBoletimSilvDispostivo.Append(resultado.NUM_ARVORE);
            refBoletimSilvDispostivo.Append(resultado.NUM_FUSTE);
            refBoletimSilvDispostivo.Append(resultado.NUM_SECAO);
            refBoletimSilvDispostivo.Append(resultado.FLAG_ORIGEM_ITEM_MEDICAO);
            refBoletimSilvDispostivo.Append(resultado.CD_CHAVE);

            return refBoletimSilvDispostivo.ToString();
        }

        /// <summary>
        /// The result's own note wins when it still has text after CRLF pairs are removed and it is
        /// trimmed. The plot's DCR_RAZAO, when not blank, replaces it. For example, a note of
        /// "\r\n" gives an empty string, "  x " gives "x", and a DCR_RAZAO of "y" gives "y" in
        /// either case.
        /// </summary>
        private string getObservacao(SPP_RESULTADOS2 resultado, SPP_MEDICOES_PARCELAS medicao)
        {
            string observacao = string.Empty;
            if (resultado.DCR_OBSERVACAO != null && resultado.DCR_OBSERVACAO.ToString().Replace("\r\n", string.Empty).Trim() != string.Empty)
            {
                observacao = resultado.DCR_OBSERVACAO.ToString().Trim();
            }
            if (!string.IsNullOrWhiteSpace(medicao.DCR_RAZAO))
            {
                observacao = medicao.DCR_RAZAO;
            }
            return observacao;
        }

        /// <summary>
        /// Loads one plot measurement by its code. It returns null when no row matches or when the
        /// query throws; the exception message goes to the console.
        /// </summary>
        private static SPP_MEDICOES_PARCELAS getSppMedicoesParcelas(int cdMedicaoParcela)
        {
            try
            {
                const string sql = @"SELECT 
                                *
                            FROM 
                                SPP_MEDICOES_PARCELAS a
                            WHERE
                                a.CD_MEDICAO_PARCELA = {0}
                           LIMIT 1";
                return App.Database.ExecuteEscalar<SPP_MEDICOES_PARCELAS>(string.Format(sql, cdMedicaoParcela)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Turns one stored result into the record posted to the hub. It copies the device name and
        /// serial from local preferences (empty by default) and the result's fields, then clears
        /// fields by plot action and level.
        /// </summary>
        private ResultadoXML createResultXML(SPP_RESULTADOS2 resultado)
        {
            iPreferenciasLocais prefLocal = DependencyService.Get<iPreferenciasLocais>();
            var DEVICE_NAME = prefLocal?.obtemPreferencia("DEV_NAME", string.Empty);
            var DEVICE_SERIAL = prefLocal?.obtemPreferencia("DEV_SERIAL_IMEI", string.Empty);

            SPP_MEDICOES_PARCELAS medicao = getSppMedicoesParcelas(resultado.CD_MEDICAO_PARCELA);

            // Nullable position numbers become 0 through GetValueOrDefault, NUM_TAMANHO_PARCELA
            // starts at 1, and both device-name fields get the same preference value.
            ResultadoXML xmlResultado = new ResultadoXML
            {
                DEVICE_NAME = DEVICE_NAME,
                DEVICE_SERIAL = DEVICE_SERIAL,
                NOME_DISPOSITIVO = DEVICE_NAME,
                CD_FORNECEDOR = resultado.CD_FORNECEDOR.ToString(),
                CD_UNIDADE_GESTAO = resultado.CD_UNIDADE_GESTAO,
                ManagementUnit = resultado.CD_UNIDADE_GESTAO.ToString(),               

                CD_CHAVE = resultado.CD_CHAVE,
                CD_MEDICAO_PARCELA = resultado.CD_MEDICAO_PARCELA,
                CD_MEDICAO = resultado.CD_MEDICAO,
                CD_MEDICAO_PLANTIO = resultado.CD_MEDICAO_PLANTIO,
                CD_PARCELA = resultado.CD_PARCELA,
                CD_PLANTIO = resultado.CD_PLANTIO,
                ID_REGIAO = resultado.ID_REGIAO,
                ID_PROJETO = resultado.ID_PROJETO,
                CD_TALHAO = resultado.CD_TALHAO,
                NRO_PARCELA = resultado.NRO_PARCELA,
                COORD_X = resultado.CORD_X,
                COORD_Y = resultado.CORD_Y,
                DATA_MEDICAO = resultado.DATA_MEDICAO,      
                CD_NIVEL = resultado.CD_NIVEL,
                NUM_FILA = resultado.NUM_FILA.GetValueOrDefault(),
                NUM_ARVORE = resultado.NUM_ARVORE.GetValueOrDefault(),
                NUM_FUSTE = resultado.NUM_FUSTE.GetValueOrDefault(),
                NUM_SECAO = resultado.NUM_SECAO.GetValueOrDefault(),
                CD_OBJETIVO_MEDICAO = resultado.CD_OBJETIVO_MEDICAO,
                FLAG_ORIGEM_ITEM_MEDICAO = resultado.FLAG_ORIGEM_ITEM_MEDICAO,
                VLR_VARIAVEL = Convert.ToDouble(resultado.VLR_VARIAVEL),
                TXT_VARIAVEL = resultado.TXT_VARIAVEL,
                CD_GRUPO_ATRIBUTO = resultado.CD_GRUPO_ATRIBUTO,
                CD_USUARIO = resultado.CD_USUARIO,
                CD_OPERACAO = resultado.CD_OPERACAO,
                VLR_TEMPO_COLETA = resultado.QTD_TEMPO_COLETA,
                NUM_TAMANHO_PARCELA = 1,
                CD_TAMANHO_PARCELA = resultado.CD_TAMANHO_PARCELA,
                CD_MOTIVO_ANULACAO = resultado.CD_MOTIVO_ANULACAO,

                DATA_HORA_INICIO = resultado.DATA_HORA_INICIO,
                DATA_HORA_FIM = resultado.DATA_HORA_FIM,

                REF_BOLETIM_SILV_DISPOSITIVO = getRefBoletimSilvDispositivo(resultado),

                DCR_OBSERVACAO = getObservacao(resultado, medicao)
            };

            // For a plot whose action flag is add, the plot measurement code, plot code and
            // annulment reason are sent as 0.
            if (medicao.FLAG_ACAO_PARCELA == FLAG_ACAO_PARCELA_VALUES.add)
            {
                xmlResultado.CD_MEDICAO_PARCELA = 0;
                xmlResultado.CD_PARCELA = 0;
                xmlResultado.CD_MOTIVO_ANULACAO = 0;
            }

            // Only levels 1 and 5 keep row, tree and stem. Level 3 also drops every plot field,
            // and only level 5 keeps the section. For example, level 3 sends 0 for row, tree,
            // stem, plot codes, sizes and section, and a null NRO_PARCELA; level 1 keeps row, tree
            // and stem but sends section 0.
            if (xmlResultado.CD_NIVEL != 1 && xmlResultado.CD_NIVEL != 5)
            {
                xmlResultado.NUM_ARVORE = 0;
                xmlResultado.NUM_FILA = 0;
                xmlResultado.NUM_FUSTE = 0;
            }

            if (xmlResultado.CD_NIVEL == 3)
            {
                xmlResultado.NRO_PARCELA = null;
                xmlResultado.CD_PARCELA = 0;
                xmlResultado.CD_MEDICAO_PARCELA = 0;
                xmlResultado.NUM_TAMANHO_PARCELA = 0;
                xmlResultado.CD_TAMANHO_PARCELA = 0;
            }

            if (xmlResultado.CD_NIVEL != 5)
            {
                xmlResultado.NUM_SECAO = 0;
            }

            return xmlResultado;
        }

        /// <summary>
        /// Envia todas as medições e imagens da parcela para o HUB.
        /// </summary>
        private async Task<bool> EnviarDadosAsync(iWSHub webServiceHUB)
        {
            try
            {
                // Management units that have something to send; each one becomes its own post and
                // gets its own callback.
                var ugs = getBO().getUnidadesGestaoEnvio();
                // Counts the units posted, not results. The success callback compares its own
                // count against this number.
                countEnviar = 0;
                foreach (var ug in ugs)
                {
                    // A unit is packaged and posted only when the log e-mail step returns true.
                    // Otherwise the unit is skipped and not counted.
                    if (sendEmailLog())
                    {
                        // Unsent results of this unit; the registro header comes from local
                        // preferences.
                        var lsResultadoSend = getBO().getListNaoEnviadosByUG(ug);
                        var registro = RegistroHUB.createFromPreferenciasLocais();

                        lsResultadoSend.ForEach(r =>
                        {
                            ResultadoXML xmlResultado = createResultXML(r);
                            registro.SPP_IMPORTACAO_HUB_TEMP.Add(xmlResultado);
                        });

                        registro.ManagementUnit = ug.ToString();
                        // The supplier of the package is taken from the first result of the unit.
                        registro.CD_FORNECEDOR = lsResultadoSend[0].CD_FORNECEDOR;
                        // Until this loop runs, IMAGEM holds a file path. The loop replaces it
                        // with the file's bytes in Base64; for example, a 3-byte file becomes 4
                        // characters. Each image id is recorded so that the success callback marks
                        // exactly these images.
                        registro.SPP_IMPORTACAO_HUB_IMG = prepararImagensParaEnvio(ug);
                        foreach (var img in registro.SPP_IMPORTACAO_HUB_IMG)
                        {
                                byte[] bytes = System.IO.File.ReadAllBytes(img.IMAGEM);
                                img.IMAGEM = Convert.ToBase64String(bytes);
                                imagensEnviadas.Add(img.Id);
                        }

                        // A table is added only when its list has rows, so the DataSet can hold
                        // zero, one or two tables.
                        DataSet ds = new DataSet();

                        if (registro.SPP_IMPORTACAO_HUB_TEMP.Count > 0)
                        {
                            DataTable resultados = DataSetUtils.ClassToDataTable(registro.SPP_IMPORTACAO_HUB_TEMP);
                            ds.Tables.Add(resultados);
                        }

                        if (registro.SPP_IMPORTACAO_HUB_IMG.Count > 0)
                        {
                            DataTable imagens = DataSetUtils.ClassToDataTable(registro.SPP_IMPORTACAO_HUB_IMG);
                            ds.Tables.Add(imagens);
                        }

                        // The whole package travels as this serialized DataSet string.
                        var fileContent = DataSetUtils.ConvertDataSetToString(ds);
                        registro.FileContent = fileContent;

                        // The lists are emptied after serialization, so results and images reach
                        // the hub only inside FileContent and are not sent a second time as lists.
                        registro.SPP_IMPORTACAO_HUB_TEMP.Clear();
                        registro.SPP_IMPORTACAO_HUB_IMG.Clear();
                        // The success callback marks the unit named in the registro it gets back.
                        countEnviar++;
                        // The post is not awaited here. Its outcome arrives through
                        // onPostResultadoCompleted or onPostResultadoError.
                        webServiceHUB.enviarDados(registro);
                    }
                }
                // When no unit was posted no callback will come, so the loading modal is closed
                // here.
                if (countEnviar == 0)
                    await Navigation.PopModalAsync(true);
            }
            catch (Exception ex)
            {
                // Any exception while building or posting shows the message, closes the loading
                // modal and returns false.
                await DisplayAlert(AppResources.error, AppResources.senddownloadOperations + ": " + ex.Message, AppResources.ok);
                await Navigation.PopModalAsync(true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Callback de sucesso do envio dos dados para o servidor.
        /// </summary>
        private async Task onPostSuccessAsync(int cdUnidadeGestaoEnviado)
        {
            // Runs once per successful unit. The two status updates are async void calls and start
            // without being awaited.
            try
            {
                alterarStatusDeImagensEnviadasAsync(cdUnidadeGestaoEnviado);
                alterarStatusDeResultadosEnviados(cdUnidadeGestaoEnviado);
                countEnviado++;
                // countEnviar is the number of management units posted, so the loading modal closes
                // and the page pops only after one success has arrived for every posted unit.
                if (countEnviado == countEnviar)
                {
                    await Navigation.PopModalAsync(true);
                    await DisplayAlert(AppResources.success, AppResources.sendMeasurementsMessage, AppResources.ok);
                    ((MenuPage)((MasterDetailPage)App.Navegador.Parent).Master).Reload();
                    await Navigation.PopAsync(true);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                await App.Navegador.DisplayAlert(AppResources.erro, e.Message, AppResources.ok);
            }
        }

        /// <summary>
        /// Callback de erro do envio dos dados para o servidor.
        /// </summary>
        /// <param name="e1"></param>
        private async Task onPostErrorAsync(EventArgs e1)
        {

            // Shows the server message. The modal is popped only while one is open, so an error
            // that comes after the modal has closed does not try to pop again.
            var configArgs = (ConfigArgs)e1;
            await DisplayAlert(AppResources.error, configArgs.message, AppResources.ok);
            try { if (Navigation.ModalStack.Count > 0) await Navigation.PopModalAsync(true); }
            catch (Exception e) {
                Console.WriteLine(e.Message);
                await App.Navegador.DisplayAlert(AppResources.erro, e.Message, AppResources.ok);
            }
        }

        /// <summary>
        /// Unsent images of a unit, where ENVIADO is null or 'N'. It returns null when the query
        /// throws, and callers must allow for that.
        /// </summary>
        private static List<SPP_IMAGEM> getImagensNaoEnviadas(int cdUnidadeGestao)
        {
            try
            {
                const string sql = @"SELECT 
                                * 
                            FROM 
                                SPP_IMAGEM a
                            WHERE
                                (a.ENVIADO IS NULL OR a.ENVIADO = 'N') AND
                                a.CD_UNIDADE_GESTAO = {0}";
                return App.Database.ExecuteEscalar<SPP_IMAGEM>(string.Format(sql, cdUnidadeGestao)).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Coleta as imagens não enviadas da unidade de gestão, para serem usadas no envio ao HUB.
        /// </summary>
        private List<ImagemXML> prepararImagensParaEnvio(int cdUnidadeGestao)
        {
            // Always returns a list: it is empty when the query gives null, an empty result or an
            // error. The error alert is shown without being awaited.
            var retorno = new List<ImagemXML>();
            try
            {
                var lstImagens = getImagensNaoEnviadas(cdUnidadeGestao);

                if (!DratevikExtend.isEmptyOrNull(lstImagens))
                {
                    foreach (SPP_IMAGEM lp in lstImagens)
                    {
                        // Copies each image into the hub's image record. IMAGEM is still the file
                        // path here; EnviarDadosAsync replaces it with the file content.
                        retorno.Add(new ImagemXML
                        {
                            Id = lp.Id,
                            CD_OBJETIVO_MEDICAO_IMG = lp.CD_OBJETIVO_MEDICAO,
                            CD_UNIDADE_GESTAO = lp.CD_UNIDADE_GESTAO,
                            CD_MEDICAO_IMG = lp.CD_MEDICAO,
                            ID_REGIAO_IMG = lp.ID_REGIAO,
                            ID_PROJETO_IMG = lp.ID_PROJETO,
                            CD_TALHAO_IMG = lp.CD_TALHAO,
                            NRO_PARCELA_IMG = lp.NRO_PARCELA,
                            CD_MEDICAO_PLANTIO_IMG = lp.CD_MEDICAO_PLANTIO,
                            CD_PARCELA_IMG = lp.CD_PARCELA,
                            IMAGEM = lp.IMAGEM,
                            CD_GRUPO = lp.CD_GRUPO,
                            DATA_HORA = lp.DATA_HORA
                        });
                    }
                }
            }
            catch
            {
                DisplayAlert(AppResources.error, AppResources.errorPreparingImagesForUpload, AppResources.ok);
            }

            return retorno;
        }

        /// <summary>
        /// Altera o status de imagens enviadas para exibir na tela de envio de medições.
        /// </summary>
        private async void alterarStatusDeImagensEnviadasAsync(int cdUnidadeGestao)
        {
            try
            {
                // Re-reads the unsent images at callback time and marks those that went in the
                // package. Images captured after it was built stay unsent.
                var lstImagens = getImagensNaoEnviadas(cdUnidadeGestao);
                // Only images whose ids were packed are updated, and each is saved one by one.
                foreach (SPP_IMAGEM li in lstImagens.Where(i => imagensEnviadas.Contains(i.Id)))
                {
                    li.ENVIADO = statusEnviado;
                    App.Database.Save(li);
                }
            }
            catch
            {
                await App.Navegador.DisplayAlert(AppResources.error, AppResources.errorOnChangeImageStatusToSent, AppResources.ok);
            }
        }

        private async void alterarStatusDeResultadosEnviados(int cdUnidadeGestao)
        {

            try
            {
                // Reads the unit's unsent results again at callback time and marks every one of
                // them as sent in both flags.
                var lstResultados = getBO().getListNaoEnviadosByUG(cdUnidadeGestao);
                foreach (SPP_RESULTADOS2 li in lstResultados)
                {
                    li.FLAG_ENVIADO = statusEnviado;
                    li.ENVIADO = statusEnviado;
                    App.Database.UpdateTable(li);
                }
            }
            catch
            {
                await App.Navegador.DisplayAlert(AppResources.error, AppResources.errorOnChangeResultsStatusToSent, AppResources.ok);
            }
        }

        /// <summary>
        /// Reloads the list every time the page is shown, including when returning to it.
        /// </summary>
        protected override async void OnAppearing()
        {
            ReSyncList();
        }

        /// <summary>
        /// Its boolean result decides, for each unit, whether EnviarDadosAsync packages and posts
        /// it.
        /// </summary>
        public bool sendEmailLog()
        {
            return EmailLogEnvioCustom.SendEmail();
        }

        /// <summary>
        /// Rebuilds the shared plot list from the BO. The send button is enabled only when there is
        /// at least one plot. Each plot's unit and supplier are filled from its SPP_MEDICOES record
        /// before the plot is added.
        /// </summary>
        public void ReSyncList()
        {
            try{ 
                EnviarDadosPage.lsParecelas.Clear();
                var lsParcela = getBO().getListParcelasEnvio();

                if (lsParcela.Count() == 0)
                {
                    btnEnviar.IsEnabled = false;
                }
                else
                {
                    btnEnviar.IsEnabled = true;

                    foreach (SPP_MEDICOES_PARCELAS li in lsParcela)
                    {
                        SPP_MEDICOES m = getBO().getSppMedicao(li.CD_MEDICAO);
                        li.CD_UNIDADE_GESTAO = m.CD_UNIDADE_GESTAO;
                        li.CD_FORNECEDOR = m.CD_FORNECEDOR;
                        lsParecelas.Add(li);
                    }

                    listaVParcelas.EndRefresh();
                }

                // ReSyncList runs on every appearance and refresh, so this check keeps the button
                // from being added twice.
                if (!conteudo.Children.Contains(btnEnviar))
                    conteudo.Children.Add(btnEnviar);
                } catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }
    }
}
