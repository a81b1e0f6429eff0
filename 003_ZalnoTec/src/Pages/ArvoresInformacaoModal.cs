/*
 * Shows a modal table of tree records for the current measurement and plot. A fixed identifier
 * column sits on the left with a horizontally scrollable data grid beside it, both inside one
 * vertical scroll view so their rows stay aligned. The constructor builds the layout with a
 * loading view in place. OnAppearing then gets the two grids from carregaGrid and a pit count from
 * ConsultaCova off the UI thread, fills the three summary labels and swaps the loading view for
 * the grids. criaLinha styles each data cell and tallies flagged rows in contadorErros.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZalnoTec.Custom;
using ZalnoTec.Model;
using Xamarin.Forms;

namespace ZalnoTec.Pages
{
    public partial class ArvoresInformacaoModal : PagePadrao
    {
        Grid grid;
        Grid gridId;
        Label nroParcelaTitulo;

        Label totalLabel;
        Label totalCovas;
        Label totalErrosAviso;
        View load;
        StackLayout conteudo;

        Color corTitulos;
        Color corTexto;
        Color semiTransparentColor;
        /// <summary>
        /// Counts rows flagged by criaLinha; shown in totalErrosAviso once loading has finished.
        /// </summary>
        int contadorErros;
        /// <summary>
        /// Last row already counted by criaLinha, so several flagged cells in the same row add only
        /// one error.
        /// </summary>
        int? linhaAnterior;
        /// <summary>
        /// Sum and divisor pairs per key, taken from the third item of the loaded grid result.
        /// </summary>
        Dictionary<int, valuesGrid> listaMediaValores;

        /// <summary>
        /// Starts at zero and is replaced in OnAppearing by the record count returned with the
        /// grids.
        /// </summary>
        int linha;
        int coluna;
        int key;
        string valorCampo;

        public ArvoresInformacaoModal()
        {
            linha = 0;
            coluna = 0;

            corTitulos = new Color(220, 220, 220, 1);
            // Opaque white despite the field name; used as the page background and for odd rows.
            semiTransparentColor = Color.FromHex("#FFFFFF");
            corTexto = Color.FromHex("#585858");

            grid = new Grid()
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.Center
            };

            gridId = new Grid()
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.Center
            };

            nroParcelaTitulo = new Label
            {
                BackgroundColor = Color.FromHex("#dbdbdb"),
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = corTexto,
                Text = Resx.AppResources.id,
                FontSize = 15
            };

            totalLabel = new Label
            {
                BackgroundColor = corTitulos,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = corTexto,
                Text = "",
                FontSize = 15
            };

            totalCovas = new Label
            {
                BackgroundColor = corTitulos,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = corTexto,
                Text = "",
                FontSize = 15
            };

            totalErrosAviso = new Label
            {
                BackgroundColor = corTitulos,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = corTexto,
                Text = "",
                FontSize = 15
            };

            StackLayout innerContent = new StackLayout
            {
                Padding = 0,
                Margin = 0,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                Children = {
                    grid
                }
            };

            CustomScrollView scroll = new CustomScrollView
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Always,
                Orientation = ScrollOrientation.Horizontal,
                Content = innerContent
            };

            

            StackLayout inner2 = new StackLayout
            {
                Padding = 0,
                Margin = 0,
                MinimumWidthRequest = 100,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                Children = {
                    gridId
                }
            };

            // Puts the identifier column and the sideways-scrolling grid side by side; the outer
            // vertical ScrollView then scrolls both together, keeping their rows in line.
            conteudo = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = semiTransparentColor,
                Children = {
                    inner2,
                    scroll
                }
            };

            // Spinner content shown beside the grids until OnAppearing removes it.
            load = new LoadingPage().Content;
            conteudo.Children.Add(load);

            ScrollView inner = new ScrollView
            {
                Padding = 2,
                IsClippedToBounds = false,
                Orientation = ScrollOrientation.Vertical,
                Content = conteudo
            };

            StackLayout novoConteudo = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = semiTransparentColor,
                Children = {
                    totalLabel,
                    totalCovas,
                    totalErrosAviso,
                    inner
                }
            };

            this.setConteudo(Resx.AppResources.generalInformation, novoConteudo);
            // Hides the base page's eBusca view on this page.
            eBusca.IsVisible = false;
        }

        /// <summary>
        /// Builds a header cell in the same grey style as the identifier title.
        /// </summary>
        public Label CriaColuna(string texto)
        {
            return new Label
            {
                BackgroundColor = Color.FromHex("#dbdbdb"),
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = corTexto,
                Text = texto,
                FontSize = 15
            };
        }

        /// <summary>
        /// Builds one table cell, coloured by row parity, and turns its text red when ocorrencia is
        /// nonzero.
        /// </summary>
        public Label criaLinha(string texto, int linha, int ocorrencia, bool semCor = false)
        {
            var cor = Color.Transparent;
            var corText = Color.Black;

            // Zebra striping: linha 3 gives white, linha 2 gives #f2f2f2; semCor below overrides
            // both with white.
            if (linha % 2 != 0)
            {
                cor = semiTransparentColor;
            }
            else
            {
                cor = Color.FromHex("#f2f2f2");
            }

            if (semCor)
            {
                cor = semiTransparentColor;
            }

            if (ocorrencia != 0)
            {
                corText = Color.Red;
                // Counts an error only when this row differs from the last one counted, e.g. two
                // red cells in row 4 add one; rows merge only when their calls come one after
                // another.
                if (!linhaAnterior.HasValue || linhaAnterior != linha)
                {
                    contadorErros += 1;
                    linhaAnterior = linha;
                }
            }

            return new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "  " + texto,
                HeightRequest = 35,
                BackgroundColor = cor,
                TextColor = corText,
                FontSize = 15
            };
        }

        protected async override void OnAppearing()
        {
            // Both loads run on the thread pool, one after the other; code after each await
            // resumes on the UI thread, so the labels and grids are changed there.
            var gridsRetorno = await Task.Run(() =>
            {
                return carregaGrid();
            });

            string totCovas = await Task.Run(() =>
            {
                return ConsultaCova();
            });

            this.listaMediaValores = gridsRetorno.Item3;
            this.linha = gridsRetorno.Item4;

            this.totalCovas.Text = Resx.AppResources.totalPit + ": " + totCovas;
            this.totalLabel.Text = Resx.AppResources.totalRecords + ": " + linha;
            this.totalErrosAviso.Text = Resx.AppResources.totalOccurrences + ": " + contadorErros.ToString();

            conteudo.Children.Remove(load);
            // The header goes in cell 0,0 of the identifier grid; Item1 and Item2 are added
            // without positions.
            gridId.Children.Add(nroParcelaTitulo, 0, 0);
            gridId.Children.Add(gridsRetorno.Item1);
            grid.Children.Add(gridsRetorno.Item2);
        }

        /// <summary>
        /// Counts level-1 pits for the current measurement and plot; grouping by NUM_FILA and
        /// NUM_ARVORE returns one row per row/tree pair, so records (1,1), (1,1), (1,2) give "2".
        /// </summary>
        private string ConsultaCova()
        {
            string query = @"SELECT 
                            *
                        FROM 
                            SPP_RESULTADOS2 a
                        WHERE 
                            a.CD_NIVEL = 1 AND
                            a.CD_MEDICAO = {0} AND
                            a.CD_PARCELA = {1} AND
                            a.CD_MEDICAO_PARCELA = {2}
                        GROUP BY 
                            a.NUM_FILA,
                            a.NUM_ARVORE";

            query = String.Format(query,
                App.Respondendo.MEDICAO.CD_MEDICAO,
                App.Respondendo.PARCELA.CD_PARCELA,
                App.Respondendo.PARCELA.CD_MEDICAO_PARCELA);

            var temp = App.Database.ExecuteEscalar<SPP_RESULTADOS2>(query);

            return temp.Count().ToString();
        }

        protected override void OnDisappearing()
        {
        }

        protected override bool OnBackButtonPressed()
        {
            // Closes this modal with animation; returning true stops the default back handling.
            this.Navigation.PopModalAsync(true);
            return true;
        }

        /// <summary>
        /// A running total with its divisor, stored per key in listaMediaValores.
        /// </summary>
        public struct valuesGrid
        {
            public double total;
            public int divisor;
        }
    }
}
