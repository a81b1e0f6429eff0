/*
 * Runs one Xamarin.Forms page that inserts, edits or removes a single plot record; the mode comes
 * from the record's isNovaParcela and isRemoverParcela flags, and new takes precedence over
 * remove. The constructor builds two coordinate forms, plain decimal entries or
 * degree/minute/second grids, and shows only one of them according to IsDmsFlagged. OnAppearing
 * fills them from the GPS and fills the number and reason fields. The submit handler then takes
 * one of two paths. The remove path validates the reason, asks for confirmation, and then either
 * deletes the plot and its results or marks it removed and writes an annulment result. The other
 * path validates, converts the coordinates, inserts or updates the record, and then rewrites the
 * coordinates on the matching SPP_RESULTADOS2 rows. All of these methods share and change the same
 * parcela object before it is persisted.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Xamarin.Forms;
using Plugin.Permissions.Abstractions;
using ZalnoTec.Class;
using ZalnoTec.Resx;
using Acr.UserDialogs;
using OxyPlot.Xamarin.Forms;
using OxyPlot;
using OxyPlot.Series;
using Plugin.Media;
using System.Globalization;
using XLabs.Forms.Controls;
using CheckBox = XLabs.Forms.Controls.CheckBox;

namespace ZalnoTec
{
    public partial class EdicaoParcela : PagePadrao
    {
        /// <summary>
        /// Used when the GPS doubles become text, so the decimal separator is a period whatever the
        /// device culture is. For example, -47.25 stays "-47.25" rather than "-47,25".
        /// </summary>
        private CultureInfo usCulture;
        /// <summary>
        /// lbCordX and lbCordY hold decimal longitude and latitude, and they are visible only when
        /// the record is not DMS-flagged.
        /// </summary>
        readonly Entry lbCordX, lbCordY, etAREA_PARCELA, etNRO_PARCELA;
        /// <summary>
        /// Suffix d is degrees, m is minutes, s is seconds with a fraction, and p is the one-letter
        /// hemisphere (W/E for X, N/S for Y). These fields are visible only when IsDmsFlagged is
        /// true.
        /// </summary>
        readonly Entry 
            lbCordXd, lbCordXm, lbCordXs, lbCordXp,
            lbCordYd, lbCordYm, lbCordYs, lbCordYp;
        /// <summary>
        /// lbNumero is the plot number, which is locked for existing plots. lbRazao is the
        /// free-text reason, which is required when removing and when inserting.
        /// </summary>
        readonly Entry lbNumero;
        readonly Editor lbRazao;
        readonly ActivityIndicator loading;
        /// <summary>
        /// The record is changed in place by the click handler and the helper methods before each
        /// database write. The caller's object therefore reflects the edits even if a write later
        /// fails.
        /// </summary>
        readonly Model.SPP_MEDICOES_PARCELAS parcela;
        /// <summary>
        /// Visible and checked only when the plot is already removed. In editarParcelaAsync an
        /// unchecked box resets the flag to edit and deletes the annulment result. A hidden box is
        /// unchecked, so ordinary edits take that path too.
        /// </summary>
        readonly CheckBox cbIsRemovido;
        /// <summary>
        /// Assigned only in remove mode by createDropdownListMotivoAnulacao. It stays null
        /// otherwise, and the layout code checks for that.
        /// </summary>
        Picker pkMotivoAnulacao;

        /// <summary>
        /// Both values are set by definirBtnSubmit and read once when the submit button is built.
        /// </summary>
        Color btnSubmitColor;
        string btnSubmitText;

        public EdicaoParcela(Model.SPP_MEDICOES_PARCELAS parcela)
        {
            this.usCulture = new CultureInfo("en-US");
            this.parcela = parcela;
            this.lbCordX = new NumericTextBox { Keyboard = Keyboard.Numeric };
            this.lbCordY = new DratevikEntry { Keyboard = Keyboard.Numeric };
            //
            var exCordXd = "00°";
            var exCordXm = "00'";
            var exCordXs = "00.0000";
            // Three digits allow degrees up to 180 for longitude. The seconds field's seven
            // characters fit the "00.0000" pattern.
            this.lbCordXd = new NumericTextBox { Keyboard = Keyboard.Numeric, Placeholder = exCordXd, MaxLength = 3 };
            this.lbCordXm = new NumericTextBox { Keyboard = Keyboard.Numeric, Placeholder = exCordXm, MaxLength = 2 };
            this.lbCordXs = new NumericTextBox { Keyboard = Keyboard.Numeric, Placeholder = exCordXs, MaxLength = 7 };
            // A single hemisphere letter. Validation upper-cases it, so typing "w" is accepted.
            this.lbCordXp = new DratevikEntry { Keyboard = Keyboard.Text, MaxLength = 1, Placeholder = "E" };
            //
            var exCordYd = "00°";
            var exCordYm = "00'";
            var exCordYs = "00.0000";
            this.lbCordYd = new NumericTextBox { Keyboard = Keyboard.Numeric, Placeholder = exCordYd, MaxLength = 3 };
            this.lbCordYm = new NumericTextBox { Keyboard = Keyboard.Numeric, Placeholder = exCordYm, MaxLength = 2 };
            this.lbCordYs = new NumericTextBox { Keyboard = Keyboard.Numeric, Placeholder = exCordYs, MaxLength = 7 };
            this.lbCordYp = new Entry { Keyboard = Keyboard.Text, MaxLength = 1, Placeholder = "N" };
            //
            this.lbNumero = new NumericTextBox { Keyboard = Keyboard.Numeric, Placeholder = "000000000", MaxLength = 9 };
            this.lbRazao = new Editor { Keyboard = Keyboard.Text, Placeholder = AppResources.enterReason, MaxLength = 100, HeightRequest = 75 };

            if (this.parcela.isNovaParcela == false)
            {
                // Nao eh possivel alterar o nro da parcela,
                this.lbNumero.IsEnabled = false;
            }

            // Component of removed plots
            this.cbIsRemovido = new CheckBox
            {
                Checked = parcela.isParcelaRemovida,
                IsVisible = parcela.isParcelaRemovida
            };

            // This must run before btnSubmit is created, because the initializer below reads
            // btnSubmitColor and btnSubmitText. Without it the button would get a default color
            // and no text.
            definirBtnSubmit();

            // Botoes
            var btnSubmit = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = this.btnSubmitColor,
                TextColor = Color.White,
                CornerRadius = 10,
                Text = this.btnSubmitText
            };
            // In remove mode the coordinates are never converted or saved. In insert/edit mode,
            // validation runs first, then conversion into COORD_X/COORD_Y, then the number and
            // reason are copied, then the insert or update, and finally the coordinates on the
            // results are updated.
            btnSubmit.Clicked += async (sender, e) =>
            {
                // This flag was fixed by the caller, so the page cannot switch between removing
                // and editing.
                if (parcela.isRemoverParcela)
                {
                    // Validar promeiro
                    if (validarRemover() == true)
                    {
                        await removerParcelaAsync();
                    }
                }
                else
                {
                    // Validar Entrys
                    if (await validarCordenadasAsync(parcela.IsDmsFlagged))
                    {
                        // Converts the input into parcela.COORD_X/COORD_Y before saving. A parse
                        // failure shows an alert and nothing is saved.
                        if (!await formatarCordenadasAsync())
                            return;
                        // These are copied only after the coordinates convert successfully, so a
                        // parse failure leaves the number and reason unchanged on the record.
                        this.parcela.NRO_PARCELA = this.lbNumero.Text;
                        this.parcela.DCR_RAZAO = this.lbRazao.Text;

                        if (this.parcela.isNovaParcela)
                        {
                            await adicionarParcelaAsync();
                        }
                        else
                        {
                            await editarParcelaAsync();
                        }

                        // adicionarParcelaAsync and editarParcelaAsync show their own error alerts
                        // and do not throw. This step, the menu reload and the page pop therefore
                        // run in either case.
                        await atualizarCordenadasParcelaAsync();
                        App.MenuPadrao.Reload();
                        OnBackButtonPressed();
                    }
                }
            };

            // Layout

            var lbInfoRemovidoed = new Label
            {
                Text = AppResources.removed,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // Shows the "removed" label with its checkbox. It is hidden unless the plot is already
            // removed, and it is also hidden in remove mode.
            var gridRemovedPlot = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = { new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)} },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                }
            };
            gridRemovedPlot.Children.Add(lbInfoRemovidoed, 0, 0);
            gridRemovedPlot.Children.Add(this.cbIsRemovido, 1, 0);
            gridRemovedPlot.IsVisible = parcela.isParcelaRemovida;

            // The star widths 2:2:4:2 give the seconds field twice the width of the degree, minute
            // and hemisphere fields, so "00.0000" fits.
            var gridX = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                }
            };
            gridX.Children.Add(this.lbCordXd, 0, 0);
            gridX.Children.Add(this.lbCordXm, 1, 0);
            gridX.Children.Add(this.lbCordXs, 2, 0);
            gridX.Children.Add(this.lbCordXp, 3, 0);

            var gridY = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                }
            };
            gridY.Children.Add(this.lbCordYd, 0, 0);
            gridY.Children.Add(this.lbCordYm, 1, 0);
            gridY.Children.Add(this.lbCordYs, 2, 0);
            gridY.Children.Add(this.lbCordYp, 3, 0);

            // Remove mode makes every input read-only except the reason. configInputs later
            // disables each DMS entry on its own as well.
            if (parcela.isRemoverParcela)
            {
                this.lbCordX.IsEnabled = false;
                this.lbCordY.IsEnabled = false;
                gridX.IsEnabled = false;
                gridY.IsEnabled = false;
                this.lbNumero.IsEnabled = false;
                gridRemovedPlot.IsVisible = false;

                // The picker is created here so it exists before the layout is built. It is
                // inserted into the layout further down.
                createDropdownListMotivoAnulacao();
            }

            // Only one coordinate form is shown. Its labels stay the same, and validation and
            // conversion use the same flag to pick which fields to read.
            if (parcela.IsDmsFlagged == true) {
                this.lbCordX.IsVisible = false;
                this.lbCordY.IsVisible = false;

            } else {
                gridX.IsVisible = false;
                gridY.IsVisible = false;
            }

            var layout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 10,
                Children = {
                    new Label{ Text = AppResources.coordinate + " X:"},
                    gridX,
                    this.lbCordX,
                    new Label{ Text = AppResources.coordinate + " Y:"},
                    gridY,
                    this.lbCordY,
                    new Label{ Text = AppResources.number },
                    this.lbNumero,
                    new Label{ Text = AppResources.reason },
                    this.lbRazao,
                    gridRemovedPlot,
                    btnSubmit
                    }
            };

            // The picker goes at the index of gridRemovedPlot, which places it just after the
            // reason editor and before the removed-plot row and the button.
            if (this.pkMotivoAnulacao != null)
            {
                layout.Children.Insert(layout.Children.IndexOf(gridRemovedPlot), this.pkMotivoAnulacao);
            }

            // The title combines the mode and the record's current number, for example "Edition :
            // 12". For a new plot it shows whatever number the caller set on the record.
            this.setConteudo(this.getTitulo(parcela) + " : " + parcela.NRO_PARCELA, layout);
            this.eBusca.IsVisible = false;

        }

        /// <summary>
        /// Uses the same precedence as definirBtnSubmit: new first, then remove, then edit.
        /// </summary>
        string getTitulo(Model.SPP_MEDICOES_PARCELAS parcela) {
            string titulo;
            if (parcela.isNovaParcela) {
                titulo = AppResources.insertNewParcel;
            } else if (parcela.isRemoverParcela) {
                titulo = AppResources.remove;
            } else {
                titulo = AppResources.edition;
            }
            return titulo;
        }


        /// <summary>
        /// Runs on every appearance. Returning to this page therefore overwrites the number and
        /// reason fields from the record, and overwrites the coordinate fields when a GPS fix
        /// arrives. Fields the user typed but has not submitted are lost.
        /// </summary>
        protected override async void OnAppearing()
        {
            // Buscar localizacao
            PermissionStatus location = PermissionStatus.Unknown;

            // recuperar permissao atual
            location = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
            // Permission is requested only when the check does not return Granted. The final
            // status decides below whether a position is read at all.
            if (location != PermissionStatus.Granted)
            {
                //Solicitar permissao
                location = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();
            }

            var locator = CrossGeolocator.Current;
            // The accuracy is 50 meters. Listening starts at most once, with a one-second
            // interval, a 10-meter minimum distance and no heading.
            locator.DesiredAccuracy = 50;

            if (!locator.IsListening)
            {
                await locator.StartListeningAsync(TimeSpan.FromMilliseconds(1000), 10, false);
            }

            // If geolocation is off or unavailable, no coordinate field is touched and any
            // existing text remains.
            if (locator.IsGeolocationEnabled && locator.IsGeolocationAvailable)
            {
                Position position = null;

                var x = string.Empty;
                var y = string.Empty;
                if (location == PermissionStatus.Granted)
                {
                    // Waits up to 10 seconds for a fix; without one the fields stay empty.
                    try
                    {
                        // Waits up to 10 seconds for a fix. On timeout the fields stay as they
                        // were.
                        position = await locator.GetPositionAsync(TimeSpan.FromMilliseconds(10000));
                        x = position.Longitude.ToString(usCulture);
                        y = position.Latitude.ToString(usCulture);

                        if (parcela.IsDmsFlagged == true) {
                            // Splits each decimal degree into parts for the DMS fields. The
                            // seconds text joins Seconds and Milliseconds with a dot, so 12 and
                            // 345 become "12.345". getPontoCardeal receives the two letters that
                            // the hemisphere field accepts.
                            SexagesimalAngle coordenadaX = SexagesimalAngle.FromDouble(Convert.ToDecimal(position.Longitude));
                            SexagesimalAngle coordenadaY = SexagesimalAngle.FromDouble(Convert.ToDecimal(position.Latitude));

                            lbCordXd.Text = coordenadaX.Degrees.ToString();
                            lbCordXm.Text = coordenadaX.Minutes.ToString();
                            lbCordXs.Text = coordenadaX.Seconds.ToString() + "." + coordenadaX.Milliseconds.ToString();
                            lbCordXp.Text = coordenadaX.getPontoCardeal("WE");
                            lbCordYd.Text = coordenadaY.Degrees.ToString();
                            lbCordYm.Text = coordenadaY.Minutes.ToString();
                            lbCordYs.Text = coordenadaY.Seconds.ToString() + "." + coordenadaY.Milliseconds.ToString();
                            lbCordYp.Text = coordenadaY.getPontoCardeal("NS");
                        } else {
                            lbCordX.Text = x;
                            lbCordY.Text = y;
                        }
                    }
                    catch (TaskCanceledException)
                    {
                    }
                } else {
                    // Without permission, the decimal fields are set to empty strings and the DMS
                    // fields are left unchanged.
                    lbCordX.Text = x;
                    lbCordY.Text = y;

                }
            }

            if (this.parcela.isNovaParcela == false)
            {
                this.lbNumero.Text = this.parcela.NRO_PARCELA;
            }
            else
            {
                // A new plot is offered the highest numeric plot number in its measurement plus
                // one. For example, existing "3" and "10" suggest "11".
                this.lbNumero.Text = this.lastNroPlotAddOne().ToString();
            }
            this.lbRazao.Text = this.parcela.DCR_RAZAO;

            // Runs after the fields are filled, so remove mode ends with every DMS entry disabled.
            configInputs();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Pops the page without awaiting it, and returns true so the platform does not also handle
        /// the back press. The save and remove paths call this directly to close the page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            this.Navigation.PopAsync();
            return true;
        }

        /// <summary>
        /// Acts only in remove mode. In other modes the enabled state set by the constructor is
        /// kept.
        /// </summary>
        void configInputs()
        {
            if (this.parcela.isRemoverParcela == true)
            {
                lbCordXd.IsEnabled = false;
                lbCordXm.IsEnabled = false;
                lbCordXs.IsEnabled = false;
                lbCordXp.IsEnabled = false;
                lbCordYd.IsEnabled = false;
                lbCordYm.IsEnabled = false;
                lbCordYs.IsEnabled = false;
                lbCordYp.IsEnabled = false;
            }
        }

        /// <summary>
        /// Any exception makes this return false after an alert, for example int.Parse on empty or
        /// non-digit degrees. In DMS mode, "23", "30", "15.5" and "S" give a negative Y built from
        /// 23°30'15.5". In decimal mode the text is stored as typed, without parsing.
        /// </summary>
        async Task<bool> formatarCordenadasAsync()
        {
            try
            {
                 if (parcela.IsDmsFlagged == true)
                {
                    SexagesimalAngle coordenadaX = new SexagesimalAngle();
                    coordenadaX.Degrees = int.Parse(lbCordXd.Text);
                    coordenadaX.Minutes = int.Parse(lbCordXm.Text);
                    coordenadaX.setSecAndMili(lbCordXs.Text);
                    // This tests with Contains, but validation has already limited the field to a
                    // W or E letter after upper-casing.
                    if(lbCordXp.Text.ToUpper().Contains("W")) {
                        coordenadaX.IsNegative = true;
                    } else {
                        // se for E tem que ser false
                        coordenadaX.IsNegative = false;
                    }
                    SexagesimalAngle coordenadaY = new SexagesimalAngle();
                    coordenadaY.Degrees = int.Parse(lbCordYd.Text);
                    coordenadaY.Minutes = int.Parse(lbCordYm.Text);
                    coordenadaY.setSecAndMili(lbCordYs.Text);
                    if(lbCordYp.Text.ToUpper().Contains("S")) {
                        coordenadaY.IsNegative = true;
                    } else {
                        // se for N tem que ser false
                        coordenadaY.IsNegative = false;
                    }
                    parcela.COORD_X = coordenadaX.ConvertDegreeAngleToDouble();
                    parcela.COORD_Y = coordenadaY.ConvertDegreeAngleToDouble();

                } else {

                    parcela.COORD_X = this.lbCordX.Text;
                    parcela.COORD_Y = this.lbCordY.Text;
                }
                return true;
            }
            catch
            {
                await App.Navegador.DisplayAlert(AppResources.error, AppResources.errorWhenFormattingCoordinates, AppResources.ok);
                return false;
            }
        }

        /// <summary>
        /// The insert and edit buttons share one color and the remove button gets the other.
        /// New-plot mode wins if both flags are set.
        /// </summary>
        void definirBtnSubmit()
        {
            var btnColor1 = Color.FromHex("f4af69");
            var btnColor2 = Color.FromHex("FF3333");

            if (parcela.isNovaParcela == true)
            {
                btnSubmitText = AppResources.insertNewParcel;
                btnSubmitColor = btnColor1;
            }
            else if (parcela.isRemoverParcela == true)
            {
                btnSubmitText = AppResources.remove;
                btnSubmitColor = btnColor2;
            }
            else
            {
                btnSubmitText = AppResources.save + " " + AppResources.coordinate;
                btnSubmitColor = btnColor1;
            }
        }

        /// <summary>
        /// Lists every SPP_MOTIVOS_ANULACOES row and preselects the first one. An empty table
        /// leaves the index at -1, and the removal result then records reason code 0.
        /// </summary>
        void createDropdownListMotivoAnulacao()
        {
            var listaMotivos_Anulacao = App.Database.Get<Model.SPP_MOTIVOS_ANULACOES>().ToList();
            this.pkMotivoAnulacao = new Picker
            {
                Title = AppResources.reasonForAnnulation,
                ItemsSource = listaMotivos_Anulacao,
                ItemDisplayBinding = new Binding("DCR_MOTIVO_ANULACAO"),
                SelectedIndex = listaMotivos_Anulacao.Count > 0 ? 0 : -1
            };
        }

        /// <summary>
        /// Marks the record as added with FLAG_REMEDICAO "N" before inserting. That add flag is
        /// what later makes removal delete the plot permanently instead of marking it.
        /// </summary>
        async Task adicionarParcelaAsync()
        {
            try
            {
                parcela.FLAG_ACAO_PARCELA = Model.FLAG_ACAO_PARCELA_VALUES.add;
                parcela.FLAG_REMEDICAO = "N";
                parcela.DCR_RAZAO = this.lbRazao.Text;

                App.Database.Insert(parcela);
            }
            catch
            {
                await App.Navegador.DisplayAlert(AppResources.error, AppResources.errorInsertParcel, AppResources.ok);
            }
        }

        async Task editarParcelaAsync()
        {
            try
            {

                // A plot still flagged add keeps that flag, so a later removal deletes it
                // outright. A checked box keeps the current flag, such as remove.
                if (parcela.FLAG_ACAO_PARCELA != Model.FLAG_ACAO_PARCELA_VALUES.add
                    && this.cbIsRemovido.Checked == false)
                {
                    this.parcela.FLAG_ACAO_PARCELA = Model.FLAG_ACAO_PARCELA_VALUES.edit;
                }

                // Caso estaja revertendo uma parcela, tambem tem que cancelar o resultado
                if (this.cbIsRemovido.Checked == false) {
                    await cancelarResultadosParaExclusaoAsync();
                }

                parcela.DCR_RAZAO = this.lbRazao.Text;

                // Persistir
                App.Database.UpdateTable(this.parcela);


            }
            catch
            {
                await App.Navegador.DisplayAlert(AppResources.error, AppResources.errorUpdateParcel, AppResources.ok);
            }
        }

        /// <summary>
        /// The alert is not awaited, so this returns false right away while the message is still on
        /// screen.
        /// </summary>
        bool validarRemover()
        {
            bool valido = false;
            if (this.lbRazao.Text.isEmptyOrNull()) {
                App.Navegador.DisplayAlert(AppResources.alert, AppResources.requiredFieldReason, AppResources.ok);
            } else {
                valido = true;
            }
            return valido;
        }

        async Task removerParcelaAsync()
        {
            // A plot flagged add is deleted together with its results. Any other plot is only
            // flagged remove and gets an annulment result.
            bool apagarPermanentemente = this.parcela.FLAG_ACAO_PARCELA == Model.FLAG_ACAO_PARCELA_VALUES.add;

            var confirm = false;
            if (apagarPermanentemente) {
                confirm = await App.Navegador.DisplayAlert(AppResources.alert, AppResources.questionDeleteParcelForever, AppResources.yes, AppResources.no);
            } else {
                confirm = await App.Navegador.DisplayAlert(AppResources.alert, AppResources.questionDeleteParcel, AppResources.yes, AppResources.no);
            }

            if (confirm)
            {
                if (apagarPermanentemente)
                {
                    await removerPermanenteAsync();
                } else {
                    // The flag is written before the result row is created. If the result fails,
                    // the plot stays flagged remove without an annulment record.
                    await removerAsync();
                    await salvarResultadosParaExclusaoAsync();
                }

                App.MenuPadrao.Reload();
                OnBackButtonPressed();

            }
        }

        /// <summary>
        /// Deletes every result row of the plot first and then the plot itself, both by primary
        /// key. Any failure shows a single alert and leaves whatever was already deleted.
        /// </summary>
        async Task removerPermanenteAsync()
        {
            try
            {
                var resultados = App.Database
                    .Get<Model.SPP_RESULTADOS2>().Where(r => r.CD_MEDICAO_PARCELA == parcela.CD_MEDICAO_PARCELA).ToList();
                if (!resultados.isEmptyOrNull()) {
                    foreach(var resultado in resultados) {
                        App.Database.Delete<Model.SPP_RESULTADOS2>(resultado.Id);
                    }
                }

                App.Database.Delete<Model.SPP_MEDICOES_PARCELAS>(parcela.CD_MEDICAO_PARCELA);

            }
            catch
            {
                await App.Navegador.DisplayAlert(AppResources.error, AppResources.errorRemoveParcel, AppResources.ok);
            }
        }

        async Task removerAsync()
        {
            try
            {
                parcela.DCR_RAZAO = this.lbRazao.Text;
                this.parcela.FLAG_ACAO_PARCELA = Model.FLAG_ACAO_PARCELA_VALUES.remove;
                App.Database.UpdateTable(this.parcela);
            }
            catch
            {
                await App.Navegador.DisplayAlert(AppResources.error, AppResources.errorUpdatingParcelsForRemoval, AppResources.ok);
            }
        }

        /// <summary>
        /// Returns 0 when no measurement matches, because the objective code is an int default.
        /// </summary>
        int getObjetivoMedicaoParcela(int cdMedicao) {
            return App.Database.Get<Model.SPP_MEDICOES>()
            .Where(x => x.CD_MEDICAO == cdMedicao)
            .Select(x => x.CD_OBJETIVO_MEDICAO)
            .FirstOrDefault();
        }

        /// <summary>
        /// Returns null when no measurement has this code. salvarResultadosParaExclusaoAsync stops
        /// with an alert in that case.
        /// </summary>
        Model.SPP_MEDICOES getMedicao(int cdMedicao) {
            return App.Database.Get<Model.SPP_MEDICOES>()
            .Where(x => x.CD_MEDICAO == cdMedicao)
            .FirstOrDefault();
        }

        /// <summary>
        /// Builds one result row that records the removal. It copies the plot's identity and
        /// coordinates, the measurement's region, project, stand and planting, the reason text and
        /// the chosen annulment code, and stamps it with the current time.
        /// </summary>
        async Task salvarResultadosParaExclusaoAsync()
        {
            try {
                Model.SPP_MEDICOES medicao = getMedicao(this.parcela.CD_MEDICAO);

                if (medicao == null) {
                    await App.Navegador.DisplayAlert(AppResources.error, AppResources.errorGeneratingResultsAfterParcelRemoval, AppResources.ok);
                    return;
                }

                var resultado = new Model.SPP_RESULTADOS2();

                resultado.DCR_OBSERVACAO = this.lbRazao.Text;
                // A null picker selection gives code 0. Such a row is then not found by
                // cancelarResultadosParaExclusaoAsync, which looks only for nonzero codes.
                resultado.CD_MOTIVO_ANULACAO = (this.pkMotivoAnulacao.SelectedItem as Model.SPP_MOTIVOS_ANULACOES)?.CD_MOTIVO_ANULACAO ?? 0;
                resultado.CD_PARCELA = this.parcela.CD_PARCELA;
                resultado.NRO_PARCELA = this.parcela.NRO_PARCELA;
                resultado.CORD_X = this.parcela.COORD_X;
                resultado.CORD_Y = this.parcela.COORD_Y;
                resultado.CD_TAMANHO_PARCELA = this.parcela.CD_TAMANHO_PARCELA;
                resultado.QTD_TEMPO_COLETA = this.parcela.QTD_TEMPO_COLETA;
                resultado.CD_MEDICAO_PARCELA = this.parcela.CD_MEDICAO_PARCELA;
                resultado.CD_NIVEL = 2;
                resultado.CD_OBJETIVO_MEDICAO = getObjetivoMedicaoParcela(parcela.CD_MEDICAO);
                resultado.ID_REGIAO = medicao.ID_REGIAO;
                resultado.ID_PROJETO = medicao.ID_PROJETO;
                resultado.CD_TALHAO = medicao.CD_TALHAO;
                resultado.DATA_MEDICAO = DateTime.Now;
                resultado.CD_MEDICAO = medicao.CD_MEDICAO;
                resultado.CD_MEDICAO_PLANTIO = this.parcela.CD_MEDICAO_PLANTIO;
                resultado.CD_PLANTIO = medicao.CD_PLANTIO;

                App.Database.Save(resultado);
            }
            catch {
                await App.Navegador.DisplayAlert(AppResources.error, AppResources.errorGeneratingResultsAfterParcelRemoval, AppResources.ok);
            }
        }

        /// <summary>
        /// Finds the first result of this plot with a nonzero annulment code, which is the row
        /// salvarResultadosParaExclusaoAsync writes, and deletes only that one.
        /// </summary>
        async Task cancelarResultadosParaExclusaoAsync() {
            try {
                Model.SPP_RESULTADOS2 resultado = App.Database.Get<Model.SPP_RESULTADOS2>()
                    .Where(a => a.CD_MEDICAO_PARCELA == this.parcela.CD_MEDICAO_PARCELA && a.CD_MOTIVO_ANULACAO != 0).FirstOrDefault();
                if (!resultado.isEmptyOrNull()) {
                    App.Database.Delete<Model.SPP_RESULTADOS2>(resultado.Id);
                }
            } catch  {
                await App.Navegador.DisplayAlert(AppResources.error, AppResources.errorCancelingParcelDeletion, AppResources.ok);
            }

        }

        /// <summary>
        /// The coordinate checks and the common checks both run, so one submit can show two alerts.
        /// Any failed check makes the result false. The reason is required only for new plots, a
        /// number containing "." or "," is rejected, and the duplicate check applies only to new
        /// plots.
        /// </summary>
        async Task<bool> validarCordenadasAsync(bool isDmsFlagged)
        {
            bool isValid = false;

            if(isDmsFlagged) {
                // Cardinal letters are upper-cased first, so lowercase input passes the W/E and
                // N/S checks and is shown corrected. A field never typed stays empty.
                lbCordXp.Text = lbCordXp.Text?.ToUpper();
                lbCordYp.Text = lbCordYp.Text?.ToUpper();
                if (lbCordXd.Text.isEmptyOrNull() || lbCordXm.Text.isEmptyOrNull()
                             || lbCordXs.Text.isEmptyOrNull() || lbCordXp.Text.isEmptyOrNull()
                             || lbCordYd.Text.isEmptyOrNull() || lbCordYm.Text.isEmptyOrNull()
                            || lbCordYs.Text.isEmptyOrNull() || lbCordYp.Text.isEmptyOrNull()) {
                    await DisplayAlert(AppResources.camposObrigatorios, AppResources.eNecessarioPreencherTodosOsCampos, AppResources.ok);
                } else if(!lbCordXp.Text.Contains("W") && !lbCordXp.Text.Contains("E")) {
                    await DisplayAlert(AppResources.camposObrigatorios, AppResources.somenteValoresWEsaoValidosParaX, AppResources.ok);
                } else if(!lbCordYp.Text.Contains("N") && !lbCordYp.Text.Contains("S")) {
                    await DisplayAlert(AppResources.camposObrigatorios, AppResources.somenteValoresSNsaoValidosParaY, AppResources.ok);
                } else {
                    isValid = true;
                }
            } else {
                if (lbCordX.Text.isEmptyOrNull() || lbCordY.Text.isEmptyOrNull())
                {
                    await DisplayAlert(AppResources.camposObrigatorios, AppResources.eNecessarioPreencherTodosOsCampos, AppResources.ok);
                } else {
                    isValid = true;
                }
            }

            // Mesmo independente do GPS ou D°M'S", eh obrigatorio o preenchimento
            if ((lbRazao.Text.isEmptyOrNull() && parcela.isNovaParcela)
                || lbNumero.Text.isEmptyOrNull()) {
                isValid = false;
                await DisplayAlert(AppResources.camposObrigatorios, AppResources.eNecessarioPreencherTodosOsCampos, AppResources.ok);
            } else if (lbNumero.Text.Contains(".") || lbNumero.Text.Contains(",")) {
                isValid = false;
                await DisplayAlert(AppResources.invalidData, AppResources.invalidNumberFormatt, AppResources.ok);
            } else if (await numParcelaExisteAsync() && parcela.isNovaParcela) {
                isValid = false;
                await DisplayAlert(AppResources.invalidData, AppResources.invalidUniqueNumber, AppResources.ok);
            }


            return isValid;
        }

        /// <summary>
        /// Copies the plot's final coordinates onto its result rows for the measurement currently
        /// being answered (App.Respondendo.MEDICAO). Single quotes in the coordinate text are
        /// doubled inside the literal, so O'X is written as 'O''X'.
        /// </summary>
        async Task atualizarCordenadasParcelaAsync() {
            try {

                string q = 
                    "update SPP_RESULTADOS2 " +
                    "set CORD_X = '" + (parcela.COORD_X ?? string.Empty).Replace("'", "''") + "' , CORD_Y= '" + (parcela.COORD_Y ?? string.Empty).Replace("'", "''") + "' " +
                    "where CD_MEDICAO_PLANTIO = " + App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO.ToString() + " " +
                    "and CD_MEDICAO        = " + App.Respondendo.MEDICAO.CD_MEDICAO.ToString() + " " +
                    "and CD_MEDICAO_PARCELA =" + parcela.CD_MEDICAO_PARCELA.ToString();

                App.Database.ExecuteEscalar<Model.SPP_RESULTADOS2>(q);
            } catch {
                await App.Navegador.DisplayAlert(AppResources.error, AppResources.ErrorOnUpdateCoordinates, AppResources.ok);
            }
        }

        /// <summary>
        /// Returns true when another plot in the same measurement has exactly this number text, so
        /// "07" and "7" differ. A missing measurement also counts as taken. An exception shows an
        /// alert and returns whatever value was reached.
        /// </summary>
        async Task<bool> numParcelaExisteAsync()
        {
            bool numParcelaExiste = false;

            try
            {

                var medicao = App.Database.Get<Model.SPP_MEDICOES>().FirstOrDefault(a => a.CD_MEDICAO_PLANTIO == parcela.CD_MEDICAO_PLANTIO);
                if (medicao.isEmptyOrNull())
                {
                    numParcelaExiste = true;
                }

                var res = App.Database.Get<Model.SPP_MEDICOES_PARCELAS>().Where(a => a.CD_MEDICAO_PLANTIO == medicao.CD_MEDICAO_PLANTIO && this.lbNumero.Text.Equals(a.NRO_PARCELA)).FirstOrDefault();

                if (res != null)
                {
                    numParcelaExiste = true;
                }
            }
            catch
            {
                await App.Navegador.DisplayAlert(AppResources.error, AppResources.errorVerifyingParcelNumber, AppResources.ok);
            }

            return numParcelaExiste;
        }

        /// <summary>
        /// Scans the numeric plot numbers of the measurement and keeps one above the highest. For
        /// example, "3", then "10", then "A" give 4, then 11, and "A" is skipped. With no plots, or
        /// no measurement, the result is 0.
        /// </summary>
        int lastNroPlotAddOne() {
            int nroParcela = 0;
            var medicao = App.Database.Get<Model.SPP_MEDICOES>().FirstOrDefault(a => a.CD_MEDICAO_PLANTIO == parcela.CD_MEDICAO_PLANTIO);
            if(!medicao.isEmptyOrNull()) {
                // select NRO_PARCELA From SPP_MEDICOES_PARCELAS where CD_MEDICAO_PLANTIO = medicao.CD_MEDICAO_PLANTIO
                var plots = App.Database.Get<Model.SPP_MEDICOES_PARCELAS>().Where(a => a.CD_MEDICAO_PLANTIO == medicao.CD_MEDICAO_PLANTIO).ToList();
                foreach(var plot in plots) {
                    int parseToRange;
                    if(int.TryParse(plot.NRO_PARCELA, out parseToRange)) {                        
                        // Se o parseToRange for maior ou igual o nroParcela eh porque encontrou um numero acima,
                        // portanto, deve ser substituido por nroParcela maior + 1
                        if(parseToRange >= nroParcela) {
                            // At the nine-digit maximum the number is not incremented. The
                            // suggestion then repeats an existing number, and the duplicate check
                            // rejects it for new plots.
                            if(parseToRange == 999999999) {
                                nroParcela = parseToRange;
                            }else {
                                nroParcela = parseToRange + 1;
                            }
                        }
                    }
                }
            }
            return nroParcela;
        }

    }

}
