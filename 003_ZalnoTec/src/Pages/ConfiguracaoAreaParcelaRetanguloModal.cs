/*
 * Shows a modal page where the user enters three readings for the width and three for the length
 * of a rectangular plot, then computes the plot's area and saves it. The constructor reads the
 * section captions from the SPP_FORMA_TAMANHO table and builds one section per dimension, each
 * with left, centre and right entries. It wires the OK button and five of the six entries to
 * Calculo. Calculo parses all six entries, halves each dimension's two side readings, sums the
 * readings and multiplies length by width. It then shows the results and writes the area onto the
 * stored plot row matching App.Respondendo.PARCELA; any exception along the way ends in one error
 * alert.
 */
using Acr.UserDialogs;
using GalbeVan;
using ZalnoTec.Model;
using ZalnoTec.Resx;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalnoTec.Pages
{
    /// <summary>
    /// Derives from PagePadrao and uses its setConteudo method and its eBusca member to place the
    /// built layout on the page.
    /// </summary>
    public class ConfiguracaoAreaParcelaRetanguloModal : PagePadrao
    {
        Button btnOk, btnAddComprimento, btnAddLargura, btnRemoveLargura, btnRemoveComprimento;
        /// <summary>
        /// Buttons handed to setConteudo with the page content; the constructor puts only btnOk in
        /// it.
        /// </summary>
        List<Button> listaBt = new List<Button>();
        Grid gridComprimento, gridLargura, gridTituloPrincipal, gridTituloComprimento, gridTituloLargura, GridBtnLbLargura, gridArea;
        /// <summary>
        /// comprimento, largura and area hold the figures of the latest calculation and are
        /// overwritten on every call to Calculo, even when the later database step fails.
        /// </summary>
        double comprimento = 0, le, c, ld, largura = 0, area;
        ListView lista = new ListView();
        Entry entryLELargura, entryCLargura, entryLDLargura, entryLEComprimento, entryCComprimento, entryLDComprimento;
        /// <summary>
        /// Loaded once while the page is built and read only to pick the two section captions.
        /// </summary>
        List<SPP_FORMA_TAMANHO> listaParcelasTamanho;
        /// <summary>
        /// Captions for the width and length sections; each stays null when no row carries the
        /// matching CD_VARIAVEL.
        /// </summary>
        string tituloLargura, tituloComprimento;
        Label Labelarea, labelMediaComprimento, labelTitulo, labelTituloComprimento, TituloPrincipal, labelLe, labelC, labelLd, labelDivisao2, labelDivisao3, labelMediaLargura;
        StackLayout conteudo, titulo1, titulo2, conteudolarguraLayout, conteudoComprimentoLayout, conteudoAreaLayout;
        Grid GridBtnLbComprimento;
        public ConfiguracaoAreaParcelaRetanguloModal()
        {
            // Translucent tint shared by the area, width and length sections so they stand apart
            // from the white conteudo background.
            Color colorLayout = new Color(0, 0, 128, 0.1);

            // Reads the whole table synchronously during construction; this call sits outside any
            // try, so a database error propagates out of the constructor.
            listaParcelasTamanho = App.Database.Get<SPP_FORMA_TAMANHO>().ToList();
           
            gridTituloPrincipal = new Grid();
            gridTituloComprimento = new Grid();
            gridTituloLargura = new Grid();
            gridComprimento = new Grid();
            gridLargura = new Grid();
            GridBtnLbLargura = new Grid();
            gridArea = new Grid();
            GridBtnLbComprimento = new Grid();
            // Shows an image and no text; it is the single entry placed in listaBt.
            btnOk = new Button
            {
                Image = "unchecked.png",
                TextColor = Color.White,
                BorderRadius = 5,
                HeightRequest = 42,
                WidthRequest = 50,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            listaBt.Add(btnOk);

            labelTitulo = new Label
            {

                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            labelMediaLargura = new Label
            {
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // Side entries start with the text "0", while the centre entries get no initial text.
            entryLEComprimento = new Entry
            {
                Keyboard = Keyboard.Numeric,
                Text = "0",
                WidthRequest = 50,
                FontSize = 20,
                BackgroundColor = Color.FromHex("#f2f2f2"),
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            entryCComprimento = new Entry
            {
                Keyboard = Keyboard.Numeric,
                WidthRequest = 50,
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Start,
                BackgroundColor = Color.FromHex("#f2f2f2"),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            entryLDComprimento = new Entry
            {
                Keyboard = Keyboard.Numeric,
                Text = "0",
                WidthRequest = 50,
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.End,
                BackgroundColor = Color.FromHex("#f2f2f2"),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // Scans every row; when several rows share CD_VARIAVEL 9 or 8, the last one wins, and
            // a null NOM_VARIAVEL would throw on ToString here.
            foreach(SPP_FORMA_TAMANHO item in listaParcelasTamanho)
            {
                // Code 9 selects the width caption and code 8 selects the length caption.
                if(item.CD_VARIAVEL == 9)
                {
                    tituloLargura = item.NOM_VARIAVEL.ToString();
                }
                if (item.CD_VARIAVEL == 8)
                {
                    tituloComprimento = item.NOM_VARIAVEL.ToString();
                }
            }

            // Kept as a local because its text is fixed here and nothing changes it afterwards.
            Label labelTituloLargura = new Label
            {
                Text = tituloLargura,
                TextColor = Color.FromHex("#FFFFFF"),
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            labelTituloComprimento = new Label
            {
                TextColor = Color.FromHex("#FFFFFF"),
                Text = tituloComprimento,
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };


            TituloPrincipal = new Label
            {

                FontSize = 20,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            labelLe = new Label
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

            labelC = new Label
            {
                Text = AppResources.C+":",
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            labelLd = new Label
            {
                Text = AppResources.LD+"  :",
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // The "/2" labels sit right after the LE and LD entries, so each input row reads like
            // the formula Calculo applies: LE/2 + C + LD/2.
            labelDivisao2 = new Label
            {
                Text = "/2  ",
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            labelDivisao3 = new Label
            {
                Text = "/2",
                FontSize = 20,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            Labelarea = new Label
            {
                Text = "",
                FontSize = 20,

                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            gridComprimento.VerticalOptions = LayoutOptions.FillAndExpand;
            gridComprimento.HorizontalOptions = LayoutOptions.FillAndExpand;

            // Children.Add with column and row indexes makes the grid create the eight columns
            // implicitly, laying out the length row left to right in formula order.
            gridComprimento.Children.Add(labelLe, 0, 0);
            gridComprimento.Children.Add(entryLEComprimento, 1, 0);
            gridComprimento.Children.Add(labelDivisao2, 2, 0);
            gridComprimento.Children.Add(labelC, 3, 0);
            gridComprimento.Children.Add(entryCComprimento, 4, 0);
            gridComprimento.Children.Add(labelLd, 5, 0);
            gridComprimento.Children.Add(entryLDComprimento, 6, 0);
            gridComprimento.Children.Add(labelDivisao3, 7, 0);

            entryLELargura = new Entry
            {
                Text = "0",
                Keyboard = Keyboard.Numeric,
                WidthRequest = 50,
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Start,
                BackgroundColor = Color.FromHex("#f2f2f2"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            entryCLargura = new Entry
            {
                Keyboard = Keyboard.Numeric,
                WidthRequest = 50,
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Start,
                BackgroundColor = Color.FromHex("#f2f2f2"),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            entryLDLargura = new Entry
            {
                Text = "0",
                Keyboard = Keyboard.Numeric,
                WidthRequest = 50,
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.End,
                BackgroundColor = Color.FromHex("#f2f2f2"),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            Label labelLeLargura = new Label
            {
                Text = AppResources.LE + " :",
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            Label labelCLargura = new Label
            {
                Text = AppResources.C + ":",
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            Label labelLdLargura = new Label
            {
                Text = AppResources.LD + "  :",
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            Label labelDivisao2Largura = new Label
            {
                Text = "/2  ",
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            Label labelDivisao3Largura = new Label
            {
                Text = "/2",
                FontSize = 20,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            gridLargura.VerticalOptions = LayoutOptions.FillAndExpand;
            gridLargura.HorizontalOptions = LayoutOptions.FillAndExpand;

            // Same eight-column pattern as the length row, built from its own label instances.
            gridLargura.Children.Add(labelLeLargura, 0, 0);
            gridLargura.Children.Add(entryLELargura, 1, 0);
            gridLargura.Children.Add(labelDivisao2Largura, 2, 0);
            gridLargura.Children.Add(labelCLargura, 3, 0);
            gridLargura.Children.Add(entryCLargura, 4, 0);
            gridLargura.Children.Add(labelLdLargura, 5, 0);
            gridLargura.Children.Add(entryLDLargura, 6, 0);
            gridLargura.Children.Add(labelDivisao3Largura, 7, 0);
            gridTituloPrincipal.Children.Add(labelTitulo);
            // Put the two captions into their grids, which become the blue title bars below.
            gridTituloComprimento.Children.Add(labelTituloComprimento);
            gridTituloLargura.Children.Add(labelTituloLargura);

            gridArea.VerticalOptions = LayoutOptions.FillAndExpand;
            gridArea.HorizontalOptions = LayoutOptions.StartAndExpand;
            // A single auto-sized cell that holds only the area result.
            gridArea.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            gridArea.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            gridArea.Children.Add(Labelarea, 0, 0);
            // Hidden until Calculo has produced a value, so the page opens without an empty area
            // line.
            Labelarea.IsVisible = false;

            GridBtnLbLargura.VerticalOptions = LayoutOptions.FillAndExpand;
            GridBtnLbLargura.HorizontalOptions = LayoutOptions.FillAndExpand;
            // Three columns, auto, star and auto, of which only the first is filled, with the
            // width result label.
            GridBtnLbLargura.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            GridBtnLbLargura.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            GridBtnLbLargura.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            GridBtnLbLargura.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            GridBtnLbLargura.Children.Add(labelMediaLargura, 0, 0);

            GridBtnLbComprimento.VerticalOptions = LayoutOptions.FillAndExpand;
            GridBtnLbComprimento.HorizontalOptions = LayoutOptions.FillAndExpand;
            GridBtnLbComprimento.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            GridBtnLbComprimento.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            GridBtnLbComprimento.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            GridBtnLbComprimento.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            GridBtnLbComprimento.Children.Add(labelMediaComprimento, 0, 0);

            // Blue caption bars for the length and width sections.
            titulo1 = new StackLayout
            {
                BackgroundColor = Color.FromHex("#6E9DDF"),
                Children =
                        {
                         gridTituloComprimento
                        }
            };

            titulo2 = new StackLayout
            {
                BackgroundColor = Color.FromHex("#6E9DDF"),
                Children =
                        {
                         gridTituloLargura
                        }
            };

            conteudo = new StackLayout
            {
                Padding = 10,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromHex("#FFFFFF")
            };

            // Width section, stacked as caption bar, result label row, then input row.
            conteudolarguraLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = colorLayout,
                Children =
                        {
                        titulo2
                        }
            };

            conteudolarguraLayout.Children.Add(GridBtnLbLargura);
            conteudolarguraLayout.Children.Add(gridLargura);

            conteudoAreaLayout = new StackLayout
            {
                BackgroundColor = colorLayout,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Children =
                        {
                         gridArea
                        }
            };

            // Length section, stacked in the same order as the width section.
            conteudoComprimentoLayout = new StackLayout
            {
                BackgroundColor = colorLayout,
                VerticalOptions = LayoutOptions.Start,
                Children =
                        {
                         titulo1, GridBtnLbComprimento, gridComprimento
                        }
            };

            // The scroll view wraps conteudo so all three sections stay reachable on screens too
            // short to show them at once.
            ScrollView scroll = new ScrollView
            {
                IsClippedToBounds = true,
                VerticalOptions = LayoutOptions.End,
                Content = conteudo,
            };

            StackLayout principal = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                Children =
                        {
                            scroll
                        }
            };

            // This order fixes the on-screen stack: area result on top, then width, then length.
            conteudo.Children.Add(conteudoAreaLayout);
            conteudo.Children.Add(conteudolarguraLayout);
            conteudo.Children.Add(conteudoComprimentoLayout);

            // Hands the localized page title, the outer layout and listaBt to
            // PagePadrao.setConteudo.
            setConteudo(AppResources.areaRetangular, principal, listaBt);

            // eBusca is inherited from PagePadrao and is hidden on this page.
            eBusca.IsVisible = false;

            btnOk.Clicked += BotaoClicked;

            // Focus handlers go only on the four side entries, and EntryFocus only casts the
            // sender without changing anything.
            entryLEComprimento.Focused += EntryFocus;
            entryLDComprimento.Focused += EntryFocus;
            entryLELargura.Focused += EntryFocus;
            entryLDLargura.Focused += EntryFocus;
           
            // Completed, the keyboard's done action, triggers a recalculation from the four side
            // entries and the length centre entry; the width centre entry has no handler, so its
            // value is read only when another trigger runs Calculo.
            entryLELargura.Completed += EntryCalculo;
            entryLDLargura.Completed += EntryCalculo;
            entryLEComprimento.Completed += EntryCalculo;
            entryLDComprimento.Completed += EntryCalculo;
            entryCComprimento.Completed += EntryCalculo;
        }


        /// <summary>
        /// OK button handler; it only recalculates and leaves the page open.
        /// </summary>
        private void BotaoClicked(object sender, EventArgs e)
        {
            Calculo();
        }

        /// <summary>
        /// Shared by all five Completed subscriptions.
        /// </summary>
        private void EntryCalculo(object sender, EventArgs e)
        {
            Calculo();
        }

        /// <summary>
        /// Recomputes everything from the current entry texts on every call and does not depend on
        /// earlier results, so any handler can run it in any order.
        /// </summary>
        public void Calculo()
        {
            double LELargura, CLargura, LDLargura, LEComprimento, CComprimento, LDComprimento;

            try
            {
                // Parsing uses the device culture, so the user must type that culture's decimal
                // separator; under a comma culture "2,5" is two and a half, while a dot is not
                // read as a decimal point.
                var m2 = System.Globalization.CultureInfo.CurrentCulture;


                // Text that is not a number in that culture throws FormatException here and jumps
                // straight to the alert, leaving labels and database untouched.
                LELargura = Convert.ToDouble(entryLELargura.Text, m2);
                CLargura = Convert.ToDouble(entryCLargura.Text, m2);
                LDLargura = Convert.ToDouble(entryLDLargura.Text, m2);

                LEComprimento = Convert.ToDouble(entryLEComprimento.Text, m2);
                CComprimento = Convert.ToDouble(entryCComprimento.Text, m2);
                LDComprimento = Convert.ToDouble(entryLDComprimento.Text, m2);

                // Side readings are halved only when positive; zero stays zero and a negative
                // value is used without halving.
                if (LEComprimento > 0)
                {
                    LEComprimento /= 2;
                }

                if (LDComprimento > 0)
                {
                    LDComprimento /= 2;
                }

                if(LELargura > 0)
                {
                    LELargura /= 2;
                }

                if (LDLargura>0)
                {
                    LDLargura /= 2;
                }

                // Example: LE 10, C 20, LD 30 gives 5 + 20 + 15 = 40.
                comprimento = LEComprimento + CComprimento + LDComprimento;

                // Example: LE 4, C 6, LD 8 gives 2 + 6 + 4 = 12, so with the length above the area
                // is 40 × 12 = 480.
                largura = LDLargura + CLargura + LELargura;

                area = comprimento * largura;


                // Rounding to two places applies only to the displayed text, which is formatted
                // with the current culture; the fields and the saved area keep full precision.
                labelMediaLargura.Text = AppResources.largura + " : " + Math.Round(largura, 2).ToString();
                labelMediaComprimento.Text = AppResources.comprimento + " : " + Math.Round(comprimento, 2).ToString();
                Labelarea.Text = AppResources.area + ": " + Math.Round(area, 2).ToString();
                // The labels are updated before the database step, so if saving fails the screen
                // already shows the new figures while the alert reports an error.
                Labelarea.IsVisible = true;

                // If App.Respondendo.PARCELA is null, reading its CD_MEDICAO_PARCELA inside the
                // lookup throws and also ends in the alert.
                SPP_MEDICOES_PARCELAS parcela = App.Respondendo.PARCELA;

                // Loads every SPP_MEDICOES_PARCELAS row and takes the first with the same
                // CD_MEDICAO_PARCELA; First throws InvalidOperationException when no row matches
                // or the table is empty, which the catch below handles.
                SPP_MEDICOES_PARCELAS novaParcela = App.Database.Get<SPP_MEDICOES_PARCELAS>().First(a => a.CD_MEDICAO_PARCELA == parcela.CD_MEDICAO_PARCELA);

                // Convert.ToDecimal throws OverflowException for values outside decimal's range,
                // including infinity and NaN, and that exception is caught as well.
                novaParcela.AREA_PARCELA = Convert.ToDecimal(area);

                // Runs after every successful calculation, so repeated OK presses rewrite the same
                // row with the latest area.
                App.Database.UpdateTable(novaParcela);
            }
            catch (Exception)
            {
                // Every exception, whether from parsing, lookup, conversion or saving, shows this
                // same localized alert; DisplayAlert is not awaited, so Calculo returns while the
                // dialog is still open.
                DisplayAlert(AppResources.erro, AppResources.campoVazio, AppResources.ok);
            }
        }

        private void EntryFocus(object sender, EventArgs e)
        {
            Entry entry = (Entry)sender;
        }


        /// <summary>
        /// Runs nothing when the page goes away.
        /// </summary>
        protected override void OnDisappearing()
        {
         
         }

        /// <summary>
        /// Closes this modal with animation; returning true tells Xamarin.Forms the press was
        /// handled, so the default back navigation does not also run, and PopModalAsync is started
        /// without being awaited.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopModalAsync(true);
            return true;
        }
        /// <summary>
        /// Only forwards to the base page's appearing logic.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

    }
}
