/*
 * Shows a form for a new SPP_MEDICOES_PARCELAS record, with number, area and X/Y coordinate
 * fields, and fills the coordinates from the device location. OnAppearing calls getGeo, which
 * starts listening and attaches one PositionChanged handler; OnDisappearing stops listening and
 * detaches it. On save, the page checks the fields and rejects a number already used under the
 * current measurement. It then saves the record, stores it in App.Respondendo.NOVA_PARCELA, raises
 * the measurement's NUM_PARCELAS_PREV and closes the modal.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZalnoTec.Class;
using ZalnoTec.Model;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;

namespace ZalnoTec
{
    public class NovaParcelaPage : PagePadrao
    {
        Entry etCordX, etCordY, etAREA_PARCELA,etNRO_PARCELA;
        ActivityIndicator loading;
        EventHandler<PositionEventArgs> positionHandler;

        /// <summary>
        /// The coordinate text written by the position handler and the area parsed on save both use
        /// this culture, so the decimal separator is "." whatever the device locale is.
        /// </summary>
        CultureInfo usCulture = new System.Globalization.CultureInfo("en-US");

        public NovaParcelaPage()
        {
            this.loading= new ActivityIndicator { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 64 };
            // The area starts as "0", so the required-field check passes if the user never edits
            // it.
            this.etAREA_PARCELA = new Entry { Placeholder = Resx.AppResources.plotArea, Keyboard = Keyboard.Numeric, Text = "0" };
            this.etNRO_PARCELA = new Entry { Placeholder = Resx.AppResources.sampleNumber, Keyboard = Keyboard.Numeric};
            etCordX = new NumericTextBox() { Placeholder = Resx.AppResources.coordinate + " X", Keyboard = Keyboard.Numeric};
            etCordY = new NumericTextBox() { Placeholder = Resx.AppResources.coordinate + " Y", Keyboard = Keyboard.Numeric};

            Button btBtSalvar = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.FromHex("f4af69"),
                BorderRadius = 10,
                TextColor = Color.White,
                Text = Resx.AppResources.saveSample,
            };


            btBtSalvar.Clicked += async (object sender, EventArgs e) =>
            {
                // Whitespace-only area text passes this check, but Convert.ToDecimal then throws
                // and control lands in the catch below.
                if(string.IsNullOrEmpty(etNRO_PARCELA.Text) || string.IsNullOrEmpty(etAREA_PARCELA.Text) || string.IsNullOrEmpty(etCordX.Text) || string.IsNullOrEmpty(etCordY.Text))
                {
                    await DisplayAlert(Resx.AppResources.requiredFields, Resx.AppResources.requiredFieldsMessage, Resx.AppResources.ok);
                    return;
                }

                // The duplicate rule covers only the current measurement, so the same NRO_PARCELA
                // under another CD_MEDICAO is accepted. All rows are loaded and filtered in
                // memory.
                if (App.Database.Get<SPP_MEDICOES_PARCELAS>().Any(a => a.NRO_PARCELA == etNRO_PARCELA.Text 
                && a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO))
                    {
                    await DisplayAlert(Resx.AppResources.duplicateSample, Resx.AppResources.duplicateSampleMessage, Resx.AppResources.ok);
                }
                else

                {
                    try
                    {
                        // A comma is turned into a dot before parsing with en-US, so "2,5" and
                        // "2.5" both give 2.5. Text like "1.234,5" becomes "1.234.5" and throws.
                        SPP_MEDICOES_PARCELAS med = new SPP_MEDICOES_PARCELAS()
                        {
                            CD_PARCELA = new SPP_MEDICOES_PARCELAS().LAST_CD_Parcela(),
                            CD_MEDICAO = App.Respondendo.MEDICAO.CD_MEDICAO,
                            CD_MEDICAO_PARCELA = new SPP_MEDICOES_PARCELAS().LAST_CD(),
                            CD_MEDICAO_PLANTIO = App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO,
                            NRO_PARCELA = etNRO_PARCELA.Text,
                            AREA_PARCELA = Convert.ToDecimal(etAREA_PARCELA.Text.Replace(',', '.'), usCulture),
                            COORD_X = etCordX.Text,
                            COORD_Y = etCordY.Text,
                            FLAG_REMEDICAO = "N",
                            FLAG_FINALIZADO = "N",
                            FLAG_ACAO_PARCELA = FLAG_ACAO_PARCELA_VALUES.add
                        };

                        // The record is saved before the count update, so if the update below
                        // throws, the catch shows an error but the saved record stays.
                        App.Database.Save(med);

                        App.Respondendo.NOVA_PARCELA = med;
                        // The += raises the in-memory MEDICAO count first, and that new value goes
                        // into the SQL. For example, a count of 4 becomes 5 in both.
                        string plt = "update SPP_MEDICOES set NUM_PARCELAS_PREV= " + (App.Respondendo.MEDICAO.NUM_PARCELAS_PREV += 1).ToString()
                            + " where SPP_MEDICOES.CD_MEDICAO = " + App.Respondendo.MEDICAO.CD_MEDICAO.ToString();
                        App.Database.ExecuteEscalar<SPP_MEDICOES_PARCELAS>(plt);
                        // The modal closes only after every step succeeds; on any exception the
                        // page stays open with the user's input.
                        await this.Navigation.PopModalAsync(true);
                    }
                    catch
                    {
                        await DisplayAlert(Resx.AppResources.error, Resx.AppResources.empatyFieldError, Resx.AppResources.ok);
                    }
                }
            };

            StackLayout sl = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 10,
                Children =
                {
                    new Label {Text=Resx.AppResources.sampleNumber },
                    etNRO_PARCELA,
                    new Label {Text=Resx.AppResources.plotArea },
                    etAREA_PARCELA,
                    new Label {Text=Resx.AppResources.coordinate+" X:" },
                    etCordX,
                    new Label {Text=Resx.AppResources.coordinate+" Y:" },
                    etCordY,
                    this.loading,
                    btBtSalvar
                }
            };

            this.setConteudo(Resx.AppResources.newPlot, sl);

            eBusca.IsVisible = false;

        }

        /// <summary>
        /// Passing true only stops listening. Otherwise listening starts only when geolocation is
        /// enabled or available. The spinner is set running in either case and is stopped only by
        /// the position handler.
        /// </summary>
        public async Task getGeo(bool termina = false)
        {
            loading.IsRunning= true;

            var locator = Plugin.Geolocator.CrossGeolocator.Current;
            if (termina)
            {
                await locator.StopListeningAsync();
            }
            else if (locator.IsGeolocationEnabled || locator.IsGeolocationAvailable)
            {
                locator.DesiredAccuracy = 10d;
                

                // Updates come at most once per second and only after 10 meters of movement.
                await locator.StartListeningAsync(TimeSpan.FromMilliseconds(1000), 10d, false, null);

                // The handler from an earlier call is removed before a new one is added, so the
                // shared locator holds at most one handler from this page.
                if (positionHandler != null)
                    locator.PositionChanged -= positionHandler;
                positionHandler = (sender, e) =>
                {
                    // Longitude goes into X and latitude into Y. Listening then stops, so the
                    // first fix fills both fields and later movement does not overwrite them.
                    Position p = e.Position;
                    etCordX.Text = p.Longitude.ToString(usCulture);
                    etCordY.Text = p.Latitude.ToString(usCulture);
                    this.loading.IsRunning = false;

                    locator.StopListeningAsync();
                };
                locator.PositionChanged += positionHandler;

            }

            
          
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The call is not awaited, so OnAppearing returns before listening has started.
            getGeo();
            
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Listening is stopped even if getGeo never started it. The handler is detached so a
            // later getGeo call begins with none attached.
            Plugin.Geolocator.CrossGeolocator.Current.StopListeningAsync();
            if (positionHandler != null)
            {
                Plugin.Geolocator.CrossGeolocator.Current.PositionChanged -= positionHandler;
                positionHandler = null;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the default back handling, so the button only closes this
            // modal.
            this.Navigation.PopModalAsync();
            return true;
        }



    }
}
