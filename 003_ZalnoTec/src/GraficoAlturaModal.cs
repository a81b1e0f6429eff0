/*
 * Draws, on a modal page, the outline of one tree's stem for the tree, measurement and plot
 * currently being answered. Section heights and diameters are read from the local database and
 * plotted mirrored around zero, with the total height as the tip and a red segment at height 1.3.
 * The constructor builds the plot and its three series once, and OnAppearing refills them each
 * time the page shows. If any needed record is missing, the page shows an alert and closes itself.
 */
using ZalnoTec.Model;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Linq;
using Xamarin.Forms;

namespace ZalnoTec
{
    public class GraficoAlturaModal : PagePadrao
    {

        PlotModel plotModel;
        OxyPlot.Xamarin.Forms.PlotView plot;

        /// <summary>
        /// series1 and series2 are the right and left sides of the stem (positive and negated
        /// diameter); series3 is the horizontal segment.
        /// </summary>
        LineSeries series1;
        LineSeries series2;
        LineSeries series3;


        public GraficoAlturaModal() : base()
        {
           plot = new OxyPlot.Xamarin.Forms.PlotView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand

            };

            plotModel = new PlotModel { Title = Resx.AppResources.heightWidth };
            plotModel.Axes.Add(new OxyPlot.Axes.LinearAxis { Position = AxisPosition.Bottom,});
            plotModel.Axes.Add(new OxyPlot.Axes.LinearAxis { Position = AxisPosition.Left });
            series1 = new LineSeries() { MarkerType = OxyPlot.MarkerType.Circle, MarkerSize = 4, MarkerStroke = OxyColors.White, MarkerFill = OxyColors.SandyBrown};
            series2 = new LineSeries() { MarkerType = OxyPlot.MarkerType.Circle, MarkerSize = 4, MarkerStroke = OxyColors.White, MarkerFill = OxyColors.SandyBrown };
            series3 = new LineSeries() { MarkerType = OxyPlot.MarkerType.Circle, MarkerSize = 4, MarkerStroke = OxyColors.Red, MarkerFill = OxyColors.Red };

            var layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children ={plot}
            };

            setConteudo(Resx.AppResources.heightChart, layout, null);

            eBusca.IsVisible = false;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // Each First throws when no objective has the flag, which sends control to the
                // catch; the keys found here select which SPP_RESULTADOS2 rows hold heights and
                // diameters.
                var CD_CHAVE_ALTURA = App.Database.Get<SPP_OBJETIVOS_MEDICAO>().First(a => a.CD_OBJETIVO_MEDICAO == App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO && a.FLAG_CUB_SEC_ALT == "S").CD_CHAVE;
                var CD_CHAVE_DIAMETRO = App.Database.Get<SPP_OBJETIVOS_MEDICAO>().First(a => a.CD_OBJETIVO_MEDICAO == App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO && a.FLAG_CUB_SEC_DI == "S").CD_CHAVE;

                // Ordered by descending NUM_SECAO, so the line runs from the tip down through the
                // sections. The diameter query is lazy and is evaluated again for each height in
                // the loop.
                var listaAlturas = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.NUM_ARVORE == App.Respondendo.Arvore && a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO && a.CD_PARCELA == App.Respondendo.PARCELA.CD_PARCELA && a.CD_CHAVE == CD_CHAVE_ALTURA).OrderByDescending(a => a.NUM_SECAO);
                var listaDiametros = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.NUM_ARVORE == App.Respondendo.Arvore && a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO && a.CD_PARCELA == App.Respondendo.PARCELA.CD_PARCELA && a.CD_CHAVE == CD_CHAVE_DIAMETRO).OrderByDescending(a => a.NUM_SECAO);

                var CD_CHAVE_ALTURA_TOTAL = App.Database.Get<SPP_OBJETIVOS_MEDICAO>().First(a => a.CD_OBJETIVO_MEDICAO == App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO && a.FLAG_CUB_ALT_TOTAL == "S").CD_CHAVE;
                var alturaTotal = App.Database.Get<SPP_RESULTADOS2>().First(a => a.NUM_ARVORE == App.Respondendo.Arvore && a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO && a.CD_PARCELA == App.Respondendo.PARCELA.CD_PARCELA && a.CD_CHAVE == CD_CHAVE_ALTURA_TOTAL);

                var CD_CHAVE_DIAMETRO_TOTAL = App.Database.Get<SPP_OBJETIVOS_MEDICAO>().First(a => a.CD_OBJETIVO_MEDICAO == App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO && a.FLAG_DOMINANTE == "S").CD_CHAVE;
                var defDmaior = App.Database.Get<SPP_RESULTADOS2>().First(a => a.NUM_ARVORE == App.Respondendo.Arvore && a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO && a.CD_PARCELA == App.Respondendo.PARCELA.CD_PARCELA && a.CD_CHAVE == CD_CHAVE_DIAMETRO_TOTAL);

                // The series outlive the page's appearances, so without clearing, each return to
                // the page would append another copy of the points.
                series1.Points.Clear();
                series2.Points.Clear();
                series3.Points.Clear();
                // Both sides start at x 0 and the total height, so they meet at the tip.
                series1.Points.Add(new DataPoint(0, alturaTotal.VLR_VARIAVEL));
                series2.Points.Add(new DataPoint(0, alturaTotal.VLR_VARIAVEL));

                foreach (var item in listaAlturas)
                {
                    // Throws if a height section has no diameter with the same NUM_SECAO. For
                    // example, height 10 with diameter 15 adds (15, 10) and (-15, 10).
                    var diametro = listaDiametros.First(a => a.NUM_SECAO == item.NUM_SECAO);
                    series1.Points.Add(new DataPoint(diametro.VLR_VARIAVEL, item.VLR_VARIAVEL));
                    series2.Points.Add(new DataPoint(diametro.VLR_VARIAVEL *-1, item.VLR_VARIAVEL));
                }

                // Spans from minus to plus the FLAG_DOMINANTE value at height 1.3; a value of 20
                // gives a segment from (-20, 1.3) to (20, 1.3).
                series3.Points.Add(new DataPoint(defDmaior.VLR_VARIAVEL * -1, 1.3));
                series3.Points.Add(new DataPoint(defDmaior.VLR_VARIAVEL, 1.3));

               // Clearing first keeps the series from being listed twice after repeated
               // appearances.
               plotModel.Series.Clear();
               plotModel.Series.Add(series1);
                plotModel.Series.Add(series2);
                plotModel.Series.Add(series3);

                plot.Model = plotModel;
                // Passing true makes OxyPlot reread the series data before redrawing.
                plotModel.InvalidatePlot(true);
            }
            catch (Exception)
            {
                // Every exception, not only missing records, ends here with the same tree-missing
                // message.
                await DisplayAlert(Resx.AppResources.error, Resx.AppResources.treeMissing, Resx.AppResources.ok);
                await Navigation.PopModalAsync(true);
            }

        }

        protected override void OnDisappearing()
        {
        }


        /// <summary>
        /// Closes the modal directly and returns true, so the platform's default back handling does
        /// not also run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopModalAsync();
            return true;

        }
    }
}
