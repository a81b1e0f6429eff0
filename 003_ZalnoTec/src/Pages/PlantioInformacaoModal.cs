/*
 * Shows the details of the plantation tied to the current measurement as a read-only, two-column
 * grid of caption and value pairs. The constructor takes the plantation id from
 * App.Respondendo.MEDICAO, finds the matching SPP_PLANTIOS row in App.Database, and puts a
 * localized caption label above each field value. If the lookup or the label building throws, an
 * alert is shown and the grid may be partly or fully empty. The page is still assembled and passed
 * to setConteudo either way. The hardware back button closes the page by popping it from the modal
 * stack.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace ZalnoTec.Pages
{
    public class PlantioInformacaoModal : PagePadrao
    {
        /// <summary>
        /// Filled inside the constructor's try block. It is placed in the page layout even when
        /// that block fails partway.
        /// </summary>
        Grid grid;

        public PlantioInformacaoModal()
        {
            Color backgroundColor = Color.FromHex("#D8D8D8");
            Color backgroundColor2 = Color.FromHex("#FFFFFF");
            Color fonttColor = Color.FromHex("#585858");

            // This read is outside the try block, so an exception here leaves the constructor
            // instead of showing the alert below.
            int salvaId = App.Respondendo.MEDICAO.CD_PLANTIO;
            global::ZalnoTec.Model.SPP_PLANTIOS plantio = null;
            grid = new Grid();
            try
            {
                // First() throws InvalidOperationException when no row has this CD_PLANTIO. The
                // catch below turns that into the alert, and no labels are added.
                plantio = App.Database.Get<Model.SPP_PLANTIOS>().Where(a => a.CD_PLANTIO == salvaId).First();

                // The value labels have a white background. The numeric fields VLR_AREA, NUM_CICLO
                // and NUM_ROTACAO go through ToString() with no format argument.
                Label data1 = new Label()
                { Text = plantio.ID_REGIAO, HorizontalTextAlignment = TextAlignment.Center, BackgroundColor = backgroundColor2, FontSize = 20 };
                Label data2 = new Label()
                { Text = plantio.ID_PROJETO, HorizontalTextAlignment = TextAlignment.Center, BackgroundColor = backgroundColor2, FontSize = 20 };
                Label data3 = new Label()
                { Text = plantio.CD_TALHAO, HorizontalTextAlignment = TextAlignment.Center, BackgroundColor = backgroundColor2, FontSize = 20 };
                Label data4 = new Label()
                { Text = plantio.DCR_LOCALIDADE, HorizontalTextAlignment = TextAlignment.Center, BackgroundColor = backgroundColor2, FontSize = 20 };
                Label data5 = new Label()
                { Text = plantio.VLR_AREA.ToString(), HorizontalTextAlignment = TextAlignment.Center, BackgroundColor = backgroundColor2, FontSize = 20 };
                Label data6 = new Label()
                { Text = plantio.idade, HorizontalTextAlignment = TextAlignment.Center, BackgroundColor = backgroundColor2, FontSize = 20 };
                Label data7 = new Label()
                { Text = plantio.ESPACAMENTO, HorizontalTextAlignment = TextAlignment.Center, BackgroundColor = backgroundColor2, FontSize = 20 };
                Label data8 = new Label()
                { Text = plantio.ESPECIE, HorizontalTextAlignment = TextAlignment.Center, BackgroundColor = backgroundColor2, FontSize = 20 };
                Label data9 = new Label()
                { Text = plantio.MAT_GEN, HorizontalTextAlignment = TextAlignment.Center, BackgroundColor = backgroundColor2, FontSize = 20 };
                Label data10 = new Label()
                { Text = plantio.REGIME, HorizontalTextAlignment = TextAlignment.Center, BackgroundColor = backgroundColor2, FontSize = 20 };
                Label data11 = new Label()
                { Text = plantio.NUM_CICLO.ToString(), HorizontalTextAlignment = TextAlignment.Center, BackgroundColor = backgroundColor2, FontSize = 20 };
                Label data12 = new Label()
                { Text = plantio.NUM_ROTACAO.ToString(), HorizontalTextAlignment = TextAlignment.Center, BackgroundColor = backgroundColor2, FontSize = 20 };

                // The caption labels use the grey background and the darker grey text, so they
                // stand apart from the white value labels placed under them.
                Label texto1 = new Label()
                { HorizontalTextAlignment = TextAlignment.Center, Text = Resx.AppResources.region, BackgroundColor = backgroundColor, TextColor = fonttColor, FontSize = 20 };
                Label texto2 = new Label()
                { HorizontalTextAlignment = TextAlignment.Center, Text = Resx.AppResources.project, BackgroundColor = backgroundColor, TextColor = fonttColor, FontSize = 20 };
                Label texto3 = new Label()
                { HorizontalTextAlignment = TextAlignment.Center, Text = Resx.AppResources.stand, BackgroundColor = backgroundColor, TextColor = fonttColor, FontSize = 20 };
                Label texto4 = new Label()
                { HorizontalTextAlignment = TextAlignment.Center, Text = Resx.AppResources.locality, BackgroundColor = backgroundColor, TextColor = fonttColor, FontSize = 20 };
                Label texto5 = new Label()
                { HorizontalTextAlignment = TextAlignment.Center, Text = Resx.AppResources.area, BackgroundColor = backgroundColor, TextColor = fonttColor, FontSize = 20 };
                Label texto6 = new Label()
                { HorizontalTextAlignment = TextAlignment.Center, Text = Resx.AppResources.ageYear, BackgroundColor = backgroundColor, TextColor = fonttColor, FontSize = 20 };
                Label texto7 = new Label()
                { HorizontalTextAlignment = TextAlignment.Center, Text = Resx.AppResources.spacing, BackgroundColor = backgroundColor, TextColor = fonttColor, FontSize = 20 };
                Label texto8 = new Label()
                { HorizontalTextAlignment = TextAlignment.Center, Text = Resx.AppResources.species, BackgroundColor = backgroundColor, TextColor = fonttColor, FontSize = 20 };
                Label texto9 = new Label()
                { HorizontalTextAlignment = TextAlignment.Center, Text = Resx.AppResources.matGenetic, BackgroundColor = backgroundColor, TextColor = fonttColor, FontSize = 20 };
                Label texto10 = new Label()
                { HorizontalTextAlignment = TextAlignment.Center, Text = Resx.AppResources.regime, BackgroundColor = backgroundColor, TextColor = fonttColor, FontSize = 20 };
                Label texto11 = new Label()
                { HorizontalTextAlignment = TextAlignment.Center, Text = Resx.AppResources.cycle, BackgroundColor = backgroundColor, TextColor = fonttColor, FontSize = 20 };
                Label texto12 = new Label()
                { HorizontalTextAlignment = TextAlignment.Center, Text = Resx.AppResources.rotation, BackgroundColor = backgroundColor, TextColor = fonttColor, FontSize = 20 };

                // Children.Add(view, left, top) takes the column first, then the row. Each caption
                // sits at row r and its value at r+1, and the next pair starts at r+3. For
                // example, texto3 goes to column 0 row 3 and data3 to row 4, so rows 2, 5, 8, 11
                // and 14 get no child. RowSpacing of 0 keeps each caption flush against its value.
                grid.RowSpacing = 0;
                grid.Children.Add(texto1, 0, 0);
                grid.Children.Add(data1, 0, 1);
                grid.Children.Add(texto2, 1, 0);
                grid.Children.Add(data2, 1, 1);

                grid.Children.Add(texto3, 0, 3);
                grid.Children.Add(data3, 0, 4);
                grid.Children.Add(texto4, 1, 3);
                grid.Children.Add(data4, 1, 4);

                grid.Children.Add(texto5, 0, 6);
                grid.Children.Add(data5, 0, 7);
                grid.Children.Add(texto6, 1, 6);
                grid.Children.Add(data6, 1, 7);

                grid.Children.Add(texto7, 0, 9);
                grid.Children.Add(data7, 0, 10);
                grid.Children.Add(texto8, 1, 9);
                grid.Children.Add(data8, 1, 10);

                grid.Children.Add(texto9, 0, 12);
                grid.Children.Add(data9, 0, 13);
                grid.Children.Add(texto10, 1, 12);
                grid.Children.Add(data10, 1, 13);

                grid.Children.Add(texto11, 0, 15);
                grid.Children.Add(data11, 0, 16);
                grid.Children.Add(texto12, 1, 15);
                grid.Children.Add(data12, 1, 16);

            }
            catch (Exception)
            {
                // The Task returned by DisplayAlert is not awaited, so the constructor goes on
                // building the page while the alert is pending.
                DisplayAlert(Resx.AppResources.alert, Resx.AppResources.subcompartment, Resx.AppResources.ok);
            }

            // The grid is wrapped with 10 units of padding. It is added even if the catch ran, so
            // the page still opens.
            StackLayout layoutInformacao = new StackLayout()
            {
                Padding = 10,
                Children =
                {
                    grid
                }
            };
            // Hands the localized title and the layout to the inherited setConteudo with null as
            // its third argument. The inherited eBusca view is then hidden on this page.
            setConteudo(Resx.AppResources.information, layoutInformacao, null);
            eBusca.IsVisible = false;

        }

        /// <summary>
        /// This empty override replaces the base behaviour, so base.OnDisappearing is never run for
        /// this page.
        /// </summary>
        protected override void OnDisappearing()
        {
        }

        protected override bool OnBackButtonPressed()
        {
            // PopModalAsync is not awaited. Returning true marks the back press as handled, so the
            // platform's default back navigation does not run as well.
            Navigation.PopModalAsync();
            return true;
        }

    }
}
