/*
 * Builds a modal page that measures a plot's length and width from left-edge (LE), center (C) and
 * right-edge (LD) readings, averages any extra reading rows the user adds, and multiplies the two
 * averages into the plot area. The constructor builds the width and length sections, reads size
 * definitions and any earlier results from App.Database, and wires the buttons and the entries'
 * Completed events. The add and remove buttons push or pop generated row grids held in two
 * ObservableCollections, which calculaAreas later walks by StyleId to sum their entries.
 * calculaAreas runs from the OK button or when a right-edge entry is finished. It writes the area
 * to the plot row and saves one result record each for the length mean and the width mean, using
 * the measurement and plot in App.Respondendo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZalnoTec.Class;
using ZalnoTec.Model;
using ZalnoTec.Resx;

namespace ZalnoTec.Pages
{
    /// <summary>
    /// Page derived from PagePadrao; the fields below keep the controls and data that the row
    /// handlers and calculaAreas need after the constructor returns.
    /// </summary>
    public class ConfigurarAgrosilPastorilModal : PagePadrao
    {
        private Button btnOk;
        private Button btnAddComprimento, btnAddLargura, btnRemoveLargura, btnRemoveComprimento, btnVoltar;
        private Grid gridComprimento, gridLargura, gridTituloPrincipal, gridTituloComprimento, gridTituloLargura, GridBtnLbLargura, gridArea;
        /// <summary>
        /// comprimento and largura hold the main row's combined length and width, and area the last
        /// computed area; calculaAreas overwrites them on every run.
        /// </summary>
        private double comprimento, le, c, ld, largura, area;
        private DratevikEntry entryLELargura, entryCLargura, entryLDLargura, entryLEComprimento, entryCComprimento, entryLDComprimento;
        /// <summary>
        /// Every SPP_FORMA_TAMANHO row, loaded once in the constructor and scanned only to pick the
        /// two section titles.
        /// </summary>
        private List<SPP_FORMA_TAMANHO> listaParcelasTamanho;
        private string tituloLargura, tituloComprimento;
        private Label Labelarea, labelMediaComprimento, labelTitulo, labelTituloComprimento, TituloPrincipal;
        private Label labelLe, labelC, labelLd, labelDivisao2, labelDivisao3, labelMediaLargura;
        private StackLayout conteudo, titulo1, titulo2, conteudolarguraLayout, conteudoComprimentoLayout, conteudoAreaLayout;
        /// <summary>
        /// Buttons handed to setConteudo for the base page; only btnOk is ever added.
        /// </summary>
        private List<Button> listaBt = new List<Button>();
        private Grid GridBtnLbComprimento;
        private ListView lista = new ListView();
        /// <summary>
        /// resultadoExistenteComprimento and resultadoExistenteLargura hold earlier result records
        /// for this measurement and plot, matched by variable code; resultado is the record being
        /// filled in the save loop.
        /// </summary>
        private SPP_RESULTADOS2 resultado, resultadoExistenteComprimento, resultadoExistenteLargura;
        /// <summary>
        /// Extra length reading rows in creation order; the last item is the newest, which is both
        /// the row shown highest in the section and the one the remove button takes away.
        /// </summary>
        private ObservableCollection<Grid> novaGridComprimento = new ObservableCollection<Grid>();
        private ObservableCollection<Grid> novaGridLargura = new ObservableCollection<Grid>();
        /// <summary>
        /// Size definitions for the plot's FLAG_TIPO_TAMANHO with NUM_SEQUENCIA 1 for length and 2
        /// for width; their CD_VARIAVEL is the key of the saved result records.
        /// </summary>
        private SPP_FORMA_TAMANHO comprimentoData, larguraData;
        private SPP_MEDICOES_PARCELAS medicao;
        public ConfigurarAgrosilPastorilModal()
        {
            // Light translucent tint shared as the background of the area, width and length
            // sections.
            Color BDI = new Color(0, 0, 128, 0.1);
            listaParcelasTamanho = App.Database.Get<SPP_FORMA_TAMANHO>().ToList();
            gridTituloPrincipal = new Grid();
            gridTituloComprimento = new Grid();
            gridTituloLargura = new Grid();
            gridComprimento = new Grid();
            gridLargura = new Grid();
            GridBtnLbLargura = new Grid();
            gridArea = new Grid();
            GridBtnLbComprimento = new Grid();
            {

             // The OK button runs calculaAreas; it is the only button placed in listaBt and so the
             // only one handed to the base page.
             btnOk   = new Button
                {
                    Image = (FileImageSource)"unchecked.png",
                    TextColor = Color.White,
                    HeightRequest = 42,
                    BorderRadius = 5
                };
                // listaBt is passed to setConteudo near the end of the constructor, so the button
                // must be added before that call.
                listaBt.Add(btnOk);
            }
            {

            // Each section has an add and a remove button in its header row, beside the mean
            // label; add appends a generated reading row and remove drops the newest one.
            btnAddComprimento = new Button
                {
                    Image = (FileImageSource)"add_p.png",
                    BackgroundColor = Color.FromHex("#6E9DDF"),
                    FontSize = 16,
                    TextColor = Color.White,
                    BorderRadius = 5,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
            }
            btnAddLargura = new Button
            {  
                Image = (FileImageSource)"add_p.png",
                BackgroundColor = Color.FromHex("#6E9DDF"),
                FontSize = 16,
                TextColor = Color.White,
                BorderRadius = 5,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            btnRemoveLargura = new Button
            {
                Image = (FileImageSource)"btnNegative.png",
                BackgroundColor = Color.FromHex("#A80000"),
                TextColor = Color.White,
                BorderRadius = 5,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            btnRemoveComprimento = new Button
            {
                Image = (FileImageSource)"btnNegative.png",
                BackgroundColor = Color.FromHex("#A80000"),
                TextColor = Color.White,
                BorderRadius = 5,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            {

            // labelTitulo is put into gridTituloPrincipal but is never given text here.
            labelTitulo = new Label
                {
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
            }
            {

            // Shows the width mean, filled from an earlier saved result in the constructor or from
            // each new calculation.
            labelMediaLargura = new Label
                {
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.End,
                    HorizontalOptions = LayoutOptions.CenterAndExpand

                };
            }
            {

            // The side entries start at "0" so an untouched field still converts to a number; the
            // center entries get no initial text.
            entryLEComprimento = new DratevikEntry
                {
                    Keyboard = Keyboard.Numeric,
                    Text = "0",
                    WidthRequest = 100,
                    FontSize = 20,
                    BackgroundColor = Color.FromHex("#f2f2f2"),
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.CenterAndExpand

                };
            }
            {

            entryCComprimento = new DratevikEntry
                {
                    Keyboard = Keyboard.Numeric,
                    WidthRequest = 100,
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.Start,
                    BackgroundColor = Color.FromHex("#f2f2f2"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand

                };
            }
            {

            entryLDComprimento = new DratevikEntry
                {
                    Text = "0",
                    Keyboard = Keyboard.Numeric,
                    WidthRequest = 100,
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.End,
                    BackgroundColor = Color.FromHex("#f2f2f2"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand

                };
            }
            // Picks the section headings from the size rows: code 9 gives the width title and code
            // 8 the length title; if several rows share a code the last one read wins, and if none
            // matches the title stays null.
            foreach (var item in listaParcelasTamanho)
            {
                if(item.CD_VARIAVEL == 9)
                {
                    tituloLargura = item.NOM_VARIAVEL.ToString();
                }
                if (item.CD_VARIAVEL == 8)
                {
                    tituloComprimento = item.NOM_VARIAVEL.ToString();
                }

            }
            // Width section heading in white on the blue header strip.
            Label txtTitulo1 = new Label()
            {
                Text = tituloLargura,
                TextColor = Color.FromHex("#FFFFFF"),
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // Length section heading, styled the same as the width heading.
            labelTituloComprimento = new Label()
            {
                TextColor = Color.FromHex("#FFFFFF"),
                Text = tituloComprimento,
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            {

            TituloPrincipal = new Label
                {                    
                    FontSize = 20,
                    HorizontalOptions = LayoutOptions.CenterAndExpand

                };
            }
            // txtLe, txtC and txtLd label the width section; the length section has its own label
            // instances because a view can sit in only one parent.
            Label txtLe = new Label()
            {
                Text = AppResources.LE + " :",
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            Label txtC = new Label()
            {

                Text = AppResources.C + ":",
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Label txtLd = new Label()
            {
                Text = AppResources.LD + "  :",
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            // The "/2" labels after the edge entries show that calculaAreas halves the left and
            // right readings.
            Label txtDivisao1 = new Label()
            {
                Text = "/2  ",
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Label txtDivisao2 = new Label()
            {
                Text = "/2",
                FontSize = 20,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            // Width entries start with LE and LD at "0" and C empty, the same as the length
            // entries.
            entryLELargura = new DratevikEntry
            {
                Text = "0",
                Keyboard = Keyboard.Numeric,
                WidthRequest = 100,
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Start,
                BackgroundColor = Color.FromHex("#f2f2f2"),
                HorizontalOptions = LayoutOptions.CenterAndExpand

            };

            entryCLargura = new DratevikEntry
            {
                Keyboard = Keyboard.Numeric,
                WidthRequest = 100,
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Start,
                BackgroundColor = Color.FromHex("#f2f2f2"),
                HorizontalOptions = LayoutOptions.CenterAndExpand

            };
            entryLDLargura = new DratevikEntry
            {
                Text = "0",
                Keyboard = Keyboard.Numeric,
                WidthRequest = 100,
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.End,
                BackgroundColor = Color.FromHex("#f2f2f2"),
                HorizontalOptions = LayoutOptions.CenterAndExpand

            };
                // Labels for the length grid, duplicates of the width labels for the same
                // single-parent reason.
                labelLe = new Label()
                {

                    Text = AppResources.LE + " :",
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                labelMediaComprimento = new Label

                {
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.End,
                    HorizontalOptions = LayoutOptions.CenterAndExpand

                };


                labelC = new Label()
                {
                    Text = AppResources.C + ":",
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                labelLd = new Label()
                {
                    Text = AppResources.LD + "  :",
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                labelDivisao2 = new Label()
                {
                    Text = "/2  ",
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                 labelDivisao3 = new Label()
                {
                    Text = "/2",
                    FontSize = 20,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

            // Area label, empty and hidden until a calculation succeeds.
            Labelarea = new Label()
            {
                Text = "",
                FontSize = 20,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // Six auto-width columns hold label, entry and "/2" for the left edge and then for the
            // right edge; the length grid uses rows 1 and 2 and leaves row 0 empty, while the
            // width grid below uses rows 0 and 1.
            gridComprimento.VerticalOptions = LayoutOptions.FillAndExpand;
                gridComprimento.HorizontalOptions = LayoutOptions.FillAndExpand;
             {   
                gridComprimento.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                gridComprimento.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                gridComprimento.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                gridComprimento.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                gridComprimento.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                gridComprimento.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                gridComprimento.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                gridComprimento.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                gridComprimento.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                gridComprimento.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            }
            // Same 4 by 6 layout for the width grid.
            gridLargura.VerticalOptions = LayoutOptions.FillAndExpand;
            gridLargura.HorizontalOptions = LayoutOptions.FillAndExpand;
            {   

                gridLargura.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                gridLargura.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                gridLargura.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                gridLargura.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                gridLargura.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                gridLargura.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                gridLargura.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                gridLargura.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                gridLargura.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                gridLargura.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            }
            // Length main row: LE, "/2", LD, "/2" across row 1, then C under the first two columns
            // on row 2.
            gridComprimento.Children.Add(labelLe, 0, 1);
            gridComprimento.Children.Add(entryLEComprimento, 1, 1);
            gridComprimento.Children.Add(labelDivisao2, 2, 1);
            gridComprimento.Children.Add(labelLd, 3, 1);
            gridComprimento.Children.Add(entryLDComprimento, 4, 1);
            gridComprimento.Children.Add(labelDivisao3, 5, 1);
            gridComprimento.Children.Add(labelC, 0, 2);
            gridComprimento.Children.Add(entryCComprimento, 1, 2);

            // Width main row uses the same column order, one row higher.
            gridLargura.Children.Add(txtLe, 0, 0);
            gridLargura.Children.Add(entryLELargura, 1, 0);
            gridLargura.Children.Add(txtDivisao1, 2, 0);
            gridLargura.Children.Add(txtLd, 3, 0);
            gridLargura.Children.Add(entryLDLargura, 4, 0);
            gridLargura.Children.Add(txtDivisao2, 5, 0);
            gridLargura.Children.Add(txtC, 0, 1);
            gridLargura.Children.Add(entryCLargura, 1, 1);
            //Layout 
            gridTituloPrincipal.Children.Add(labelTitulo);
            // Each heading sits alone in its own grid, which is later wrapped in a blue
            // StackLayout.
            gridTituloComprimento.Children.Add(labelTituloComprimento);
            gridTituloLargura.Children.Add(txtTitulo1);
            // Single-cell grid that holds only the area label, aligned to the start.
            gridArea.VerticalOptions = LayoutOptions.FillAndExpand;
            gridArea.HorizontalOptions = LayoutOptions.StartAndExpand;
            {
                gridArea.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                gridArea.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            }
            gridArea.Children.Add(Labelarea, 0, 0);
            // The area label stays hidden until calculaAreas shows it, so no empty "area" line
            // appears before the first result.
            Labelarea.IsVisible = false;
            // Width header row: the mean label in the first auto column, the remove button
            // stretched across the star column, and the add button in the last auto column.
            GridBtnLbLargura.VerticalOptions = LayoutOptions.FillAndExpand;
            GridBtnLbLargura.HorizontalOptions = LayoutOptions.FillAndExpand;

               
                {
                    GridBtnLbLargura.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                    GridBtnLbLargura.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                    GridBtnLbLargura.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    GridBtnLbLargura.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                }
            GridBtnLbLargura.Children.Add(labelMediaLargura, 0, 0);
            GridBtnLbLargura.Children.Add(btnRemoveLargura, 1, 0);
            GridBtnLbLargura.Children.Add(btnAddLargura, 2, 0);
            // Length header row with the same three-column arrangement.
            GridBtnLbComprimento.VerticalOptions = LayoutOptions.FillAndExpand;
            GridBtnLbComprimento.HorizontalOptions = LayoutOptions.FillAndExpand;
            {

                GridBtnLbComprimento.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                GridBtnLbComprimento.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                GridBtnLbComprimento.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                GridBtnLbComprimento.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            }
            GridBtnLbComprimento.Children.Add(labelMediaComprimento, 0, 0);
            GridBtnLbComprimento.Children.Add(btnRemoveComprimento, 1, 0);
            GridBtnLbComprimento.Children.Add(btnAddComprimento, 2, 0);
            //Layout completo

            comprimentoData = App.Database.Get<SPP_FORMA_TAMANHO>().Where(a => a.FLAG_TIPO_TAMANHO == App.Respondendo.PARCELA.FLAG_TIPO_TAMANHO && a.NUM_SEQUENCIA == 1).FirstOrDefault(); 
            // The result lookups just below dereference comprimentoData and larguraData, so
            // definitions with sequences 1 and 2 must exist for the plot's size type.
            larguraData = App.Database.Get<SPP_FORMA_TAMANHO>().Where(a => a.FLAG_TIPO_TAMANHO == App.Respondendo.PARCELA.FLAG_TIPO_TAMANHO && a.NUM_SEQUENCIA == 2).FirstOrDefault(); 
            // Earlier result for this measurement and plot whose CD_CHAVE is the length variable;
            // the next line does the same for the width variable.
            resultadoExistenteComprimento = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO && a.CD_MEDICAO_PARCELA == App.Respondendo.PARCELA.CD_MEDICAO_PARCELA && a.CD_PARCELA == App.Respondendo.PARCELA.CD_PARCELA && a.CD_CHAVE == comprimentoData.CD_VARIAVEL).FirstOrDefault();
            resultadoExistenteLargura = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO && a.CD_MEDICAO_PARCELA == App.Respondendo.PARCELA.CD_MEDICAO_PARCELA && a.CD_PARCELA == App.Respondendo.PARCELA.CD_PARCELA && a.CD_CHAVE == larguraData.CD_VARIAVEL).FirstOrDefault();
            // The means are shown only when both earlier results exist; if only one exists, both
            // labels stay blank until the first calculation.
            if (resultadoExistenteLargura != null && resultadoExistenteComprimento != null)
            {
                // The stored values are shown unrounded here, while calculaAreas rounds the labels
                // to two decimals.
                labelMediaLargura.Text = AppResources.media+ ": "+ resultadoExistenteLargura.VLR_VARIAVEL.ToString();
                labelMediaComprimento.Text = " Media: " + resultadoExistenteComprimento.VLR_VARIAVEL.ToString();
            }
            // titulo1 wraps the length heading and titulo2 the width heading; the add handlers
            // move these back to the top of their sections after inserting a row.
            titulo1 = new StackLayout()
            {
                BackgroundColor = Color.FromHex("#6E9DDF"),
                Children = { gridTituloComprimento}
            };
            titulo2 = new StackLayout()
            {
                BackgroundColor = Color.FromHex("#6E9DDF"),
                Children = { gridTituloLargura
                }
            };
            // Vertical container for the area, width and length sections, padded and white.
            conteudo = new StackLayout
            {
                Padding = 10,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromHex("#FFFFFF"),
            };
            // Add and remove handlers only change the section layouts and collections; nothing is
            // recalculated until OK or an LD entry completes.
            btnAddComprimento.Clicked += BotaoClickedNovaGridComprimento;
            btnAddLargura.Clicked += BotaoClickedNovaGridLargura;
            btnRemoveLargura.Clicked += BtnRemoveLargura_Clicked;
            btnRemoveComprimento.Clicked += BtnRemoveComprimento_Clicked;
            // Width section starts as heading, header row, main grid; added rows are slotted in
            // right after the header row.
            conteudolarguraLayout = new StackLayout() { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End, BackgroundColor =BDI,
                Children = { titulo2 } };
            conteudolarguraLayout.Children.Add(GridBtnLbLargura);
            conteudolarguraLayout.Children.Add(gridLargura);
            // Area section, holding only the hidden area label.
            conteudoAreaLayout = new StackLayout() { BackgroundColor = BDI, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start,
                Children = { gridArea } };
            // Length section in the same heading, header row, main grid order.
            conteudoComprimentoLayout = new StackLayout() { BackgroundColor = BDI, VerticalOptions = LayoutOptions.Start,
                Children = { titulo1, GridBtnLbComprimento, gridComprimento } };
            // The scroll view lets the sections scroll once added rows make them taller than the
            // screen.
            var scrollView = new ScrollView
            {
                IsClippedToBounds = true,
                VerticalOptions = LayoutOptions.End,
                Content = conteudo
            };
            StackLayout container = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                Children = { scrollView }
            };

            // Sections appear in the order area, width, length.
            conteudo.Children.Add(conteudoAreaLayout);
            conteudo.Children.Add(conteudolarguraLayout);
            conteudo.Children.Add(conteudoComprimentoLayout);
            // The navigation bar's back arrow is hidden; the hardware back press is handled by
            // OnBackButtonPressed, which closes the modal.
            NavigationPage.SetHasBackButton(this, false);
            // setConteudo on the base page receives the title text, the container and the button
            // list.
            setConteudo(AppResources.calculateArea, container, listaBt);
            // eBusca belongs to the base page and is hidden here.
            eBusca.IsVisible = false;

            // The OK click runs the full calculation and save.
            btnOk.Clicked += BotaoClicked;

            //Evento de Completed:

            //LARGURA
            entryLELargura.Completed += (sender, e) => { entryCLargura.Focus(); };
            // Completed moves focus LE to C to LD, following entry order rather than grid
            // position; finishing LD recalculates and goes back to LE, so a row can be typed in a
            // loop.
            entryCLargura.Completed += (sender, e) => { entryLDLargura.Focus(); };
            entryLDLargura.Completed += (sender, e) => { EntryCalculo(); entryLELargura.Focus(); };

            //COMPRIMENTO
            entryLEComprimento.Completed += (sender, e) => { entryCComprimento.Focus(); };
            // Same chain for the length section; finishing either LD runs the calculation over
            // both sections.
            entryCComprimento.Completed += (sender, e) => { entryLDComprimento.Focus(); };
            entryLDComprimento.Completed += (sender, e) => { EntryCalculo(); entryLEComprimento.Focus(); };
            
        }

        /// <summary>
        /// Closes the modal through OnBackButtonPressed.
        /// </summary>
        private void BtnVoltar_Clicked(object sender, EventArgs e)
        {
            OnBackButtonPressed();
        }

        /// <summary>
        /// Removes the newest added length row from the screen and the collection. Last() on an
        /// empty collection throws InvalidOperationException, which the catch turns into the
        /// no-extra-fields alert, so the main row can never be removed.
        /// </summary>
        private void BtnRemoveComprimento_Clicked(object sender, EventArgs e)
        {

            try
            {
                // The layout is updated first while Last() still names the newest grid; dropping
                // it from the collection first would make this line remove the row before it.
                conteudoComprimentoLayout.Children.Remove(novaGridComprimento.Last());

                novaGridComprimento.Remove(novaGridComprimento.Last());

            }
            catch (Exception) { DisplayAlert(AppResources.erro, AppResources.semCamposAdicionais, AppResources.ok); }
        }

        /// <summary>
        /// Width version of the remove handler, with the same empty-collection alert and the same
        /// step order.
        /// </summary>
        private void BtnRemoveLargura_Clicked(object sender, EventArgs e)
        {

            try
            {
                
                conteudolarguraLayout.Children.Remove(novaGridLargura.Last());

                novaGridLargura.Remove(novaGridLargura.Last());

            }
            catch (Exception) { DisplayAlert(AppResources.erro, AppResources.semCamposAdicionais, AppResources.ok); }
        }

        /// <summary>
        /// Appends a new length reading row and reorders the section so the heading and header row
        /// stay on top and the new row sits right below them.
        /// </summary>
        private void BotaoClickedNovaGridComprimento(object sender, EventArgs e)
        {
            Grid grid = novaGrid();
            novaGridComprimento.Add(grid);
            // The grid is added at the end of the children, then LowerChild moves each named child
            // to the front in turn.
            conteudoComprimentoLayout.Children.Add(novaGridComprimento.Last());
            // Trace with one earlier row G1: [titulo1, header, main, G1, G2] becomes [G2, titulo1,
            // header, main, G1], then [header, G2, ...], then [titulo1, header, G2, G1, main], so
            // the newest row is shown highest.
            conteudoComprimentoLayout.LowerChild(novaGridComprimento.Last());
            conteudoComprimentoLayout.LowerChild(GridBtnLbComprimento);
            conteudoComprimentoLayout.LowerChild(titulo1);
        }

        /// <summary>
        /// Width version of the add handler, with the same reordering through LowerChild.
        /// </summary>
        private void BotaoClickedNovaGridLargura(object sender, EventArgs e)
        {
            Grid grid = novaGrid();
            novaGridLargura.Add(grid);
            conteudolarguraLayout.Children.Add(novaGridLargura.Last());
            conteudolarguraLayout.LowerChild(novaGridLargura.Last());
            conteudolarguraLayout.LowerChild(GridBtnLbLargura);
            conteudolarguraLayout.LowerChild(titulo2);
        }

        /// <summary>
        /// The OK button handler only runs calculaAreas.
        /// </summary>
        void BotaoClicked(object sender, EventArgs e)
        {

            calculaAreas();

        }
        /// <summary>
        /// Reads every entry in both sections, computes the length and width means and their
        /// product, updates the labels, writes the area to the plot row and saves the two means as
        /// result records.
        /// </summary>
        public void calculaAreas()
        {
            // Re-queried on every call instead of reusing the constructor's values, so the lookups
            // see the database as it is at calculation time.
            comprimentoData = App.Database.Get<SPP_FORMA_TAMANHO>().Where(a => a.FLAG_TIPO_TAMANHO == App.Respondendo.PARCELA.FLAG_TIPO_TAMANHO && a.NUM_SEQUENCIA == 1).FirstOrDefault(); //Pega variavel comprimento
            larguraData = App.Database.Get<SPP_FORMA_TAMANHO>().Where(a => a.FLAG_TIPO_TAMANHO == App.Respondendo.PARCELA.FLAG_TIPO_TAMANHO && a.NUM_SEQUENCIA == 2).FirstOrDefault(); //Pega a variavel largura
            resultadoExistenteComprimento = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO && a.CD_MEDICAO_PARCELA == App.Respondendo.PARCELA.CD_MEDICAO_PARCELA && a.CD_PARCELA == App.Respondendo.PARCELA.CD_PARCELA && a.CD_CHAVE == comprimentoData.CD_VARIAVEL).FirstOrDefault(); //Procura se ja existe algum resultado para esse comprimento
            resultadoExistenteLargura = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO && a.CD_MEDICAO_PARCELA == App.Respondendo.PARCELA.CD_MEDICAO_PARCELA && a.CD_PARCELA == App.Respondendo.PARCELA.CD_PARCELA && a.CD_CHAVE == larguraData.CD_VARIAVEL).FirstOrDefault(); //Procura se ja existe algum resultado para essa largura
            // The edge values are halved in place below, so after that they hold half-readings,
            // not the typed values.
            double largEsquerda, largCentro, largDireita, compEsquerda, compCentro, compDireita;
            // Running totals for the extra rows only: the length rows and the width rows.
            double somaCompMetade = 0;
            double somaCompCentro = 0;
            double somaLargMetade = 0;
            double somaLargCentro = 0;

            // Any failed conversion, cast or database call jumps to the catch, which shows the
            // empty-field error; writes done before the failure are not undone.
            try
            {
                CultureInfo ci = CultureInfo.CurrentCulture; //Recebe cultura atual do aparelho, para realizar validação de pontuação no formato numerico
                largEsquerda = Convert.ToDouble(entryLELargura.Text, ci); //Converte o valor para double no formato da cultura atual usada.
                largCentro = Convert.ToDouble(entryCLargura.Text, ci);
                largDireita = Convert.ToDouble(entryLDLargura.Text, ci);
                compEsquerda = Convert.ToDouble(entryLEComprimento.Text, ci);
                compCentro = Convert.ToDouble(entryCComprimento.Text, ci);
                compDireita = Convert.ToDouble(entryLDComprimento.Text, ci);


                // With LE 10 and LD 6 the length edges become 5 and 3, so a center of 20 later
                // gives comprimento 28.
                if (compEsquerda > 0) { compEsquerda = compEsquerda / 2; }//valida se é maior que zero e divide pela metade
                if (compDireita > 0) { compDireita = compDireita / 2; }
                if (largEsquerda > 0) { largEsquerda = largEsquerda / 2; }
                if (largDireita > 0) { largDireita = largDireita / 2; }

                // Added length rows are read by StyleId, so these strings must match the tags set
                // in novaGrid; every LE and LD value is halved and C is taken whole. The row
                // labels match no tag and are skipped.
                foreach (var itemGridComp in novaGridComprimento)
                {
                    foreach (var item in itemGridComp.Children)
                    {
                        if (item.StyleId == "entryLEnova" || item.StyleId == "entryLDnova")
                        {
                            Xamarin.Forms.Entry campoTexto = (Xamarin.Forms.Entry)item;
                            somaCompMetade = somaCompMetade + (Convert.ToDouble(campoTexto.Text.ToString()) / 2); //Converte o conteudo das entrys para somar todos resultados

                        }
                        if (item.StyleId == "entryCnova")
                        {
                            Xamarin.Forms.Entry campoTexto = (Xamarin.Forms.Entry)item;
                            somaCompCentro = somaCompCentro + Convert.ToDouble(campoTexto.Text.ToString());
                        }
                    }
                }

                // Same collection of sums for the added width rows.
                foreach (var itemGridComp in novaGridLargura)
                {
                    foreach (var item in itemGridComp.Children)
                    {
                        if (item.StyleId == "entryLEnova" || item.StyleId == "entryLDnova")
                        {
                            Xamarin.Forms.Entry campoTexto = (Xamarin.Forms.Entry)item;
                            somaLargMetade = somaLargMetade + (Convert.ToDouble(campoTexto.Text.ToString()) / 2); //Converte o conteudo das entrys para somar todos resultados

                        }
                        if (item.StyleId == "entryCnova")
                        {
                            Xamarin.Forms.Entry campoTexto = (Xamarin.Forms.Entry)item;
                            somaLargCentro = somaLargCentro + Convert.ToDouble(campoTexto.Text.ToString());

                        }
                    }
                }
                comprimento = compEsquerda + compCentro + compDireita; //Soma as 3 entry de comprimento
                // Each row adds LE/2 + C + LD/2, and the divisor is the added rows plus the main
                // row. Example: main 28 and one extra row with LE 8, C 22, LD 4 give
                // somaCompMetade 6 and somaCompCentro 22, so (22 + 6 + 28) / 2 = 28.
                double mediaComprimento = (somaCompCentro + somaCompMetade + comprimento) / (novaGridComprimento.Count() + 1);
                largura = largDireita + largCentro + largEsquerda;
                // With no added width rows the divisor is 1 and the mean is the main row alone: LE
                // 4, C 8, LD 4 gives 2 + 8 + 2 = 12.
                double mediaLargura = (somaLargCentro + somaLargMetade + largura) / (novaGridLargura.Count() + 1);
                // Area is the product of the two means, 28 × 12 = 336 in the running example.
                area = mediaComprimento * mediaLargura;
                // Rounding to two decimals is for the labels only; the area and means written
                // below keep full precision.
                labelMediaLargura.Text = AppResources.media+": " +  Math.Round(mediaLargura, 2).ToString();
                labelMediaComprimento.Text = AppResources.media + ": " + Math.Round(mediaComprimento, 2).ToString();
                Labelarea.Text = AppResources.area + ": " + Math.Round(area, 2).ToString();
                // The area label becomes visible only after the whole calculation has succeeded.
                Labelarea.IsVisible = true;
                // The current plot is kept in medicao only to supply CD_MEDICAO_PARCELA to the
                // update statement.
                medicao = App.Respondendo.PARCELA;
                // Replace turns a comma decimal separator into a dot so the numeric literal reads
                // the same under comma-decimal cultures, for example 336,5 becomes 336.5; the row
                // is chosen by plot and measurement codes.
                string medicaoSql = "update SPP_MEDICOES_PARCELAS set AREA_PARCELA= " + area.ToString().Replace(',', '.')
                    + " where SPP_MEDICOES_PARCELAS.CD_MEDICAO_PARCELA= " + medicao.CD_MEDICAO_PARCELA.ToString() +
                    " and  SPP_MEDICOES_PARCELAS.CD_MEDICAO=" + App.Respondendo.MEDICAO.CD_MEDICAO.ToString();
                App.Database.ExecuteEscalar<SPP_MEDICOES_PARCELAS>(medicaoSql);
                // Two passes: i 0 writes the length mean and i 1 the width mean; CD_CHAVE and
                // VLR_VARIAVEL below switch on the same index.
                for (int i = 0; i < 2; i++)
                {
                    // A new record is created on each pass and replaced only by the reuse rule
                    // below.
                    resultado = new SPP_RESULTADOS2();

                    // Earlier records are reused only when both exist; if either is missing, both
                    // passes save freshly created records.
                    if (resultadoExistenteLargura != null && resultadoExistenteComprimento != null) //Se não eh nulo pegar o resultado invés de criar
                    {
                        if (i == 0)
                        {
                            resultado = resultadoExistenteComprimento;
                        }
                        else
                        {
                            resultado = resultadoExistenteLargura;
                        }
                    }
                    // The identifying fields are copied from the current measurement and plot on
                    // every pass, so a reused record is refreshed as well as a new one.
                    resultado.CD_OBJETIVO_MEDICAO = App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO;
                    resultado.ID_REGIAO = App.Respondendo.MEDICAO.ID_REGIAO;
                    resultado.NRO_PARCELA = App.Respondendo.PARCELA.NRO_PARCELA;
                    resultado.CD_TALHAO = App.Respondendo.MEDICAO.CD_TALHAO;
                    resultado.FLAG_ORIGEM_ITEM_MEDICAO = "V";
                    resultado.ID_PROJETO = App.Respondendo.MEDICAO.ID_PROJETO;
                    resultado.CD_PLANTIO = App.Respondendo.MEDICAO.CD_PLANTIO;
                    // This is the key the lookups at the top of this method and in the constructor
                    // filter on, which is how a later run finds these records again.
                    resultado.CD_CHAVE = i == 0 ? comprimentoData.CD_VARIAVEL : larguraData.CD_VARIAVEL;
                    resultado.CD_MEDICAO = App.Respondendo.MEDICAO.CD_MEDICAO;
                    resultado.CD_MEDICAO_PLANTIO = App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO;
                    resultado.CD_USUARIO = App.usuarioLogado.cdUsuario;
                    resultado.CD_PARCELA = App.Respondendo.PARCELA.CD_PARCELA;
                    resultado.CD_MEDICAO_PARCELA = App.Respondendo.PARCELA.CD_MEDICAO_PARCELA;
                    resultado.CORD_X = App.Respondendo.PARCELA.COORD_X;
                    resultado.CORD_Y = App.Respondendo.PARCELA.COORD_Y;
                    resultado.CD_FORNECEDOR = App.Respondendo.MEDICAO.CD_FORNECEDOR;
                    resultado.CD_UNIDADE_GESTAO = App.Respondendo.MEDICAO.CD_UNIDADE_GESTAO;
                    // ManagementUnit holds the same management-unit code as CD_UNIDADE_GESTAO, as
                    // text.
                    resultado.ManagementUnit = App.Respondendo.MEDICAO.CD_UNIDADE_GESTAO.ToString();
                    resultado.CD_NIVEL = 2;  //Parcela
                    // A missing operation code is stored as 0.
                    resultado.CD_OPERACAO = App.Respondendo.CD_OPERACAO.HasValue ? App.Respondendo.CD_OPERACAO.Value : 0;
                    // The timestamp is taken on each save, so recalculating moves it forward.
                    resultado.DATA_MEDICAO = DateTime.Now; 
                    // The unrounded mean is stored, not the two-decimal value shown in the labels.
                    resultado.VLR_VARIAVEL = i == 0 ? mediaComprimento : mediaLargura;
                    // The tree-level fields are cleared, so a reused record carries no tree, stem
                    // or row number.
                    resultado.NUM_FUSTE = null;
                    resultado.NUM_ARVORE = null;
                    resultado.NUM_FILA = null;
                    App.Database.Save(resultado);
                }


                // The in-memory plot area is set last, after the database writes;
                // Convert.ToDecimal throws for a double outside decimal range, which also ends in
                // the catch.
                App.Respondendo.PARCELA.AREA_PARCELA = Convert.ToDecimal(area);
            }
            catch (Exception) { DisplayAlert(AppResources.error, AppResources.empatyFieldError, AppResources.ok); }
        }
        /// <summary>
        /// Builds a fresh reading row with its own labels and entries on each call, since a view
        /// can have only one parent. The entries are tagged entryLEnova, entryCnova and entryLDnova
        /// for calculaAreas; the same tags repeat in every row, which works because each grid is
        /// searched on its own.
        /// </summary>
        public Grid novaGrid() //Método para montar a grid
        {
          {

                Grid grid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                }

                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

                }

               

                Label txtLe2 = new Label()
                {
                    Text = AppResources.LE + " :",
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                Label txtC2 = new Label()
                {

                    Text = AppResources.C + ":",
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                Label txtLd2 = new Label()
                {
                    Text = AppResources.LD + "  :",
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                Label txtDivisao12 = new Label()
                {
                    Text = "/2  ",
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                Label txtDivisao22 = new Label()
                {
                    Text = "/2",
                    FontSize = 20,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                // LE and LD start at "0" like the main rows, and C starts with no text.
                DratevikEntry entryLEnova = new DratevikEntry
                {
                    Keyboard = Keyboard.Numeric,
                    Text = "0",
                    WidthRequest = 100,
                    FontSize = 20,
                    BackgroundColor = Color.FromHex("#f2f2f2"),
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // These tags are the only link between an added row and calculaAreas; renaming one
                // without changing the matching string there drops that entry from the sums.
                entryLEnova.StyleId = "entryLEnova";


                DratevikEntry entryCnova = new DratevikEntry
                {
                    Keyboard = Keyboard.Numeric,
                    WidthRequest = 100,
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.Start,
                    BackgroundColor = Color.FromHex("#f2f2f2"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                entryCnova.StyleId = "entryCnova";

                DratevikEntry entryLDnova = new DratevikEntry
                {
                    Text = "0",
                    Keyboard = Keyboard.Numeric,
                    WidthRequest = 100,
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.End,
                    BackgroundColor = Color.FromHex("#f2f2f2"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                entryLDnova.StyleId = "entryLDnova";//Adicionando ID na entry para poder utilizar em outro lugar posteriormente

                // LE and LD sit on row 1 as in the length grid, but C is placed on row 2 under the
                // LD columns rather than under LE.
                grid.Children.Add(txtLe2, 0, 1);
                grid.Children.Add(entryLEnova, 1, 1);
                grid.Children.Add(txtDivisao12, 2, 1);
                grid.Children.Add(txtLd2, 3, 1);
                grid.Children.Add(entryLDnova, 4, 1);
                grid.Children.Add(txtDivisao22, 5, 1);
                grid.Children.Add(txtC2, 3, 2);
                grid.Children.Add(entryCnova, 4, 2);


            // Focus chain within the row; finishing LD recalculates everything and returns to this
            // row's LE.
            entryLEnova.Completed += (sender, e) => { entryCnova.Focus(); };
            entryCnova.Completed += (sender, e) => { entryLDnova.Focus(); };
            entryLDnova.Completed += (sender, e) => { EntryCalculo(); entryLEnova.Focus(); };
            return grid;
            }
        }
        /// <summary>
        /// Completed handlers call this to rerun the full calculation and save.
        /// </summary>
        private void EntryCalculo()
        {

            calculaAreas();
        }
        protected override void OnDisappearing()
        {

        }
        /// <summary>
        /// Closes the modal and returns true, which tells the platform the back press is handled;
        /// PopModalAsync is not awaited, so the method returns before the pop finishes.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopModalAsync();
            return true;
        }
        /// <summary>
        /// Puts focus on the width LE entry, the start of the Completed focus chain.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            entryLELargura.Focus();
        }
    }
}
