/*
 * Lists the SPP_MEDICOES_PARCELAS rows of the current App.Respondendo.MEDICAO and shows the
 * device's coordinates under the list. When a row is picked, it offers to store those coordinates
 * on the row before opening VariaveisPage. OnAppearing drives the flow: it loads the list through
 * the static ExibeListaParcelas, sets the add button's visibility from the user's flag, and starts
 * getlocation. The first fix from getlocation, and later PositionChanged updates, fill lbCordX and
 * lbCordY, which LsParcelas_ItemSelected later parses back. The statics listaParcelas, lsParcelas,
 * cbExibeRemovidos, LISTA_PARCELA and lista_parcelas_finalizadas are shared with the nested
 * ItemParcelaCell and with the toolbar map request. Whether coordinates are decimal or sexagesimal
 * is decided once, in the constructor, from objetivoMedicao.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZalnoTec.BO;
using ZalnoTec.Class;
using ZalnoTec.Dependencias;
using ZalnoTec.Model;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using XLabs.Forms.Controls;
using System.Globalization;
using ZalnoTec.Resx;
using System.Threading.Tasks;

namespace ZalnoTec.Pages
{
    public class ParcelasPage : PagePadrao
    {
        CultureInfo usCulture = new CultureInfo("en-US");
        View load = null;
        /// <summary>
        /// bo starts as null. The constructor creates it only when MEDICAO is already set, and
        /// OnAppearing replaces it on every appearance. validaIntensidade reads it without a null
        /// check.
        /// </summary>
        ParcelaPageBO bo;
        /// <summary>
        /// lbCordX holds the longitude and lbCordY the latitude, as display text. These labels are
        /// the only place the current position is kept, so any format change must stay parseable by
        /// LsParcelas_ItemSelected.
        /// </summary>
        Label lbCordX;
        Label lbCordY;
        Label lbStatusGeo;
        /// <summary>
        /// Loaded once in the constructor. When it is null, or its FLAG_TIPO_COORDENADA is not
        /// minutos, every coordinate path on this page uses plain decimal degrees.
        /// </summary>
        SPP_OBJETIVOS_MEDICAO objetivoMedicao;

        /// <summary>
        /// Static, so each new page replaces it. ExibeListaParcelas always reads whichever checkbox
        /// instance was created last.
        /// </summary>
        public static CheckBox cbExibeRemovidos;

        /// <summary>
        /// Static so that ItemParcelaCell can find an item's position for row striping.
        /// ExibeListaParcelas replaces the whole collection instead of editing it in place.
        /// </summary>
        public static ObservableCollection<SPP_MEDICOES_PARCELAS> listaParcelas = new ObservableCollection<SPP_MEDICOES_PARCELAS>();
        StackLayout conteudo;

        Map mapa;
        Button btnNovaParcela;
        string coordX;
        string coordY;
        Plugin.Geolocator.Abstractions.Position position;
        /// <summary>
        /// This initializer's ListView is replaced by a new one in every constructor, so the static
        /// field always refers to the list of the most recently built page.
        /// </summary>
        public static  ListView lsParcelas = new ListView(ListViewCachingStrategy.RecycleElement) { VerticalOptions = LayoutOptions.FillAndExpand, HeightRequest = 200, IsRefreshing = true , };

        Button btnSalvar = null;
        /// <summary>
        /// Holds CD_PARCELA codes as a comma list led by "0", e.g. "0,12,34", which is placed
        /// inside an IN (...) clause. The leading 0 keeps the clause well formed as "IN (0)" when
        /// no parcels are loaded.
        /// </summary>
        public static string LISTA_PARCELA = "0";
        /// <summary>
        /// Holds the CD_PARCELA text of the rows whose FLAG_FINALIZADO is "S". It stays null until
        /// ExibeListaParcelas first completes.
        /// </summary>
        public static List<string> lista_parcelas_finalizadas = null;
        public ParcelasPage()
        {           

            btnSalvar = new Button()
            {
                Text = AppResources.salvarEContinuar,
                HeightRequest = 80,
                BorderRadius = 5,
                BackgroundColor = Color.FromHex("374E6F"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };

            // Builds a SELECT request covering every listed parcel, serializes it to indented JSON
            // with Newtonsoft, and passes the string to the platform's iDevice.OpenAppNorbebex. It
            // uses LISTA_PARCELA and lista_parcelas_finalizadas as the last ExibeListaParcelas run
            // left them.
            var closeButton = new ToolbarItem("Norbebex", "btnmapa.png", () =>
            {
                iDevice iDevice = DependencyService.Get<iDevice>();
                norbebexJSON gsgJson = new norbebexJSON();
                gsgJson.application_id = "NORBEBEX_ANALYTICS";
                gsgJson.user_id = App.usuarioLogado.cdUsuario;
                gsgJson.environment = "PRD";

                List<renderValuesJson> listaRender = new List<renderValuesJson>();
                // Within the UNIQUE_VALUE renderer keyed on CD_PARCELA, finished parcels get their
                // own color entry. The remaining parcels fall back to the renderer's own color.
                listaRender.Add(new renderValuesJson { values = lista_parcelas_finalizadas, color = "#3539d0" });
                gsgJson.display = new norbebexDisplayJSON { title = AppResources.selecioneAParcela };

                // application_key is assigned only for a nonzero CD_UNIDADE_OPERACIONAL; otherwise
                // it keeps its default value.
                if (App.Respondendo.MEDICAO.CD_UNIDADE_OPERACIONAL != 0)
                {
                    gsgJson.application_key = App.Respondendo.MEDICAO.CD_UNIDADE_OPERACIONAL.ToString();
                }
                gsgJson.action = "SELECT";
                gsgJson.tools = new[] { "GEOCODE", "GOTO" };
                // The primary layer is limited to the listed parcels. For example, LISTA_PARCELA
                // "0,12,34" gives the clause "CD_PARCELA IN (0,12,34)".
                gsgJson.primary_layer = new norbebexLayerJSON
                {
                    visible = "S",
                    where_clause = "CD_PARCELA IN (" + LISTA_PARCELA + ")",
                    symbology = new simbologyJson
                    {
                        symbology_option = "UNIQUE_VALUE",
                        renderer = new rendererJson
                        {
                            field = "CD_PARCELA",
                            color = "#c0392b",
                            render_values = listaRender
                        }
                    }
                };
                // The second layer shows the features whose CD_USO_SOLO equals the current
                // measurement's value.
                gsgJson.additional_layer = new norbebexLayerJSON
                {
                    visible = "S",
                    where_clause = "CD_USO_SOLO = " + App.Respondendo.MEDICAO.CD_USO_SOLO
                };
                // At most one record is returned, its CD_PARCELA. The label template fills in each
                // feature's NRO_PARCELA, and spatial validation is set to "N".
                gsgJson.select_option = new norbebexOptionJSON
                {
                    label = "Parcela nº {NRO_PARCELA}",
                    return_field = "CD_PARCELA",
                    max_records = 1,
                    spatial_validation_tolerance = 10,
                    spatial_validation = "N"
                };
                
                string sJson = JsonConvert.SerializeObject(gsgJson, Formatting.Indented);
                iDevice.OpenAppNorbebex(sJson);
            });
            
            ToolbarItems.Add(closeButton);

            // Every keystroke in eBusca re-filters the shown rows from the full listaParcelas.
            eBusca.TextChanged += EBusca_TextChanged;
            lbCordX = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 16
            };

            lbCordY = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 16
            };
            lbStatusGeo = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 14
            };

            // Rows render through ItemParcelaCell. With RecycleElement, cells are reused with new
            // BindingContexts, which is why the cell recomputes its stripe color in
            // OnBindingContextChanged.
            lsParcelas = new ListView(ListViewCachingStrategy.RecycleElement);
            lsParcelas.ItemTemplate = new DataTemplate(typeof(ItemParcelaCell));
            lsParcelas.ItemSelected += LsParcelas_ItemSelected;
            lsParcelas.HasUnevenRows = true;
            mapa = new Map(MapSpan.FromCenterAndRadius(
                            new Xamarin.Forms.Maps.Position(-20.3044106, -40.3000476),
                            Distance.FromKilometers(10)))
            {
                IsShowingUser = true,
                HeightRequest = 200,
                HasZoomEnabled = false,
                HasScrollEnabled = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MapType = MapType.Street
            };
            btnNovaParcela = new Button
            {
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Blue,
                TextColor = Color.White,
                BorderRadius = Device.OnPlatform(22, 22, 36),
                HeightRequest = Device.OnPlatform(44, 44, 36),
                MinimumHeightRequest = Device.OnPlatform(44, 44, 36),
                WidthRequest = Device.OnPlatform(44, 44, 36),
                MinimumWidthRequest = Device.OnPlatform(44, 44, 36),
                Text = "+",
                Margin = new Thickness(16)
            };
            // The "+" button derives a new parcel from the existing parcels of the measurement.
            btnNovaParcela.Clicked += BtnNovaMedicao_Clicked;

            cbExibeRemovidos = new CheckBox();

            Label lb = new Label {Text = AppResources.questionShowRemoved , VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center};

            var gridExiRem = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            gridExiRem.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            gridExiRem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridExiRem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridExiRem.Children.Add(cbExibeRemovidos, 0, 0);
            gridExiRem.Children.Add(lb, 1, 0);

            gridExiRem.Margin = new Thickness(8);
            gridExiRem.IsVisible = false;


            // The user code is read from stored preferences with "" as the default.
            // Convert.ToInt32("") throws, so a CDUSUARIO preference has to be stored before this
            // page is built.
            var cdUsuario = Convert.ToInt32(App.preferencias.obtemPreferencia("CDUSUARIO", ""));
            var usuario = App.Database.Get<SEG_USUARIO>().Where(a => a.CD_USUARIO == cdUsuario).FirstOrDefault();

            // Only users whose FLAG_ADD_REMOVE_PARCELA is sim see the show-removed row and get the
            // handler that reloads the list on toggle. For other users the checkbox stays hidden
            // and unchecked, so removed parcels stay filtered out.
            if (!usuario.isEmptyOrNull() && usuario.FLAG_ADD_REMOVE_PARCELA == FLAG_ADD_REMOVE_PARCELA_VALUES.sim)
            {
                gridExiRem.IsVisible = true;
                cbExibeRemovidos.CheckedChanged += delegate
                {
                    var med = App.Respondendo.MEDICAO;
                    if (!med.isEmptyOrNull())
                    {
                        ExibeListaParcelas(med);
                    }
                };
            }

            load = new StackLayout
            {
                Children =
                {
                    new ActivityIndicator
                    {
                        IsRunning = true,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    },
                    new Label {HorizontalTextAlignment = TextAlignment.Center,Text = AppResources.wait}
                },
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            // From top to bottom: the show-removed row, the parcel list, the add button, the
            // coordinate captions, the lbCordX/lbCordY values and the GPS status line.
            conteudo = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    gridExiRem,
                    lsParcelas,                   
                    btnNovaParcela,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Children =
                        {
                            new StackLayout
                            {
                                Orientation=StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                Children=
                                {
                                    new Label {Text = AppResources.coord + " X:                      ",HorizontalTextAlignment=TextAlignment.Start}
                                }
                            },
                            new StackLayout
                            {
                                Orientation=StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                Children=
                                {
                                    new Label {Text = AppResources.coord + " Y:",HorizontalTextAlignment=TextAlignment.Center}
                                }
                            }
                        }
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Children =
                        {
                            new StackLayout
                            {
                                Orientation=StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                Children=
                                {
                                    lbCordX ,
                                    new Label {Text = "      ",HorizontalTextAlignment=TextAlignment.Start}
                                }
                            },
                            new StackLayout
                            {
                                Orientation=StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                Children=
                                {
                                    lbCordY
                                }
                            }
                        }
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Children =
                        {
                            lbStatusGeo
                        }
                    }
                }
            };

            StackLayout stackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            ScrollView scroll = new ScrollView() { Content = stackLayout };

            AbsoluteLayout.SetLayoutFlags(btnNovaParcela, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(btnNovaParcela, new Rectangle(0.94, 0.94, 80, 80));

            stackLayout.Children.Add(conteudo);
            scroll.IsClippedToBounds = true;
            // setConteudo receives stackLayout, which wraps conteudo. The base page's lbTitulo is
            // hidden here because OnAppearing puts the name in the page Title.
            setConteudo(string.Empty, stackLayout);
            lbTitulo.IsVisible = false;

            // The coordinate format comes from the measurement's objective and is looked up only
            // here. If App.Respondendo.MEDICAO is null at construction, objetivoMedicao stays null
            // and decimal format is used for the page's whole life.
            if (App.Respondendo.MEDICAO != null)
            {
                if (bo.isEmptyOrNull())
                {
                    bo = new ParcelaPageBO();
                }
                objetivoMedicao = bo.getSppObjetivoMedicao(App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO);
            }
        }

        /// <summary>
        /// Takes the measurement's parcel with the smallest NRO_PARCELA, calls NovaMedicaoParcela
        /// on it, and opens EdicaoParcela with the result. NRO_PARCELA is a string, so it is
        /// ordered as text: "10" sorts before "2".
        /// </summary>
        void BtnNovaMedicao_Clicked(object sender, EventArgs e)
        {
            var med = App.Respondendo.MEDICAO;
            var parcela = App.Database.Get<SPP_MEDICOES_PARCELAS>().Where(a => a.CD_MEDICAO_PLANTIO == med.CD_MEDICAO_PLANTIO).OrderBy(a => a.NRO_PARCELA).FirstOrDefault();

            EdicaoParcela page = new EdicaoParcela(parcela.NovaMedicaoParcela());

            Navigation.PushAsync(page);
        }

        /// <summary>
        /// Makes the tapped row the current parcel and refuses removed parcels that are not
        /// finished. It then reads the coordinates back from the labels, offers to save them to the
        /// parcel and its SPP_RESULTADOS2 rows, and hands over to iniciaColeta. Any exception only
        /// clears the selection.
        /// </summary>
        private async void LsParcelas_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem elsewhere in this handler raises the event again with null;
            // this return makes that second call do nothing.
            if (e.SelectedItem == null)
            {
                return;
            }

            var parcelasPage = ((SPP_MEDICOES_PARCELAS)e.SelectedItem);

            if (parcelasPage == null)
            {
                await DisplayAlert(AppResources.faltaDados, AppResources.naoFoiSelecionadaNenhumaParcela, AppResources.ok);
            }
            else
            {
                try
                {
                    // Assigned before the removal check, so a parcel that is then refused is still
                    // the current one.
                    App.Respondendo.PARCELA = parcelasPage;

                    // A removed parcel (FLAG_ACAO_PARCELA remove) can still be opened once its
                    // FLAG_FINALIZADO is "S"; only removed parcels that are not finished are
                    // blocked.
                    if (parcelasPage.FLAG_ACAO_PARCELA == FLAG_ACAO_PARCELA_VALUES.remove && parcelasPage.FLAG_FINALIZADO == "N")
                    {
                        await DisplayAlert(AppResources.alert, AppResources.invalidOnOpenRemovedCollection, AppResources.ok);
                        lsParcelas.SelectedItem = null;
                        return;
                    }
                    else
                    {
                        // In minutes mode, the sexagesimal label text with "5" appended is turned
                        // back into decimal degrees before it is checked and saved.
                        if (objetivoMedicao != null && objetivoMedicao.FLAG_TIPO_COORDENADA == FLAG_TIPO_COORDENADA_VALUES.minutos)
                        {
                            double douX = SexagesimalAngle.ConvertDegreeAngleToDouble(lbCordX.Text + "5");
                            coordX = Convert.ToString(Convert.ToDouble(douX, usCulture));

                            double douY = SexagesimalAngle.ConvertDegreeAngleToDouble(lbCordY.Text + "5");
                            coordY = Convert.ToString(Convert.ToDouble(douY, usCulture));
                        }
                        else
                        {
                            // A null label text converts to 0, which leads to the GPS prompt
                            // below. Empty or unparseable text throws and ends in the catch.
                            // Convert.ToString(double) prints in the current culture, so a comma
                            // culture yields "-40,3" here.
                            coordX = Convert.ToString(Convert.ToDouble(lbCordX.Text, usCulture));
                            coordY = Convert.ToString(Convert.ToDouble(lbCordY.Text, usCulture));
                        }
                    }
                    
                    // A "0" on either axis counts as having no fix. Saving is offered only when
                    // both values are nonzero.
                    if (coordX != "0" && coordY != "0")
                    {
                        bool atualizar;
                        if (objetivoMedicao != null && objetivoMedicao.FLAG_TIPO_COORDENADA == FLAG_TIPO_COORDENADA_VALUES.minutos)
                        {
                            // In minutes mode, the prompt shows coordX and coordY re-formatted by
                            // SexagesimalAngle: "WE" for X and "NS" for Y.
                            atualizar = await DisplayAlert(AppResources.alert, AppResources.updateCoordinates + " X: " + SexagesimalAngle.FromDouble(Convert.ToDecimal(coordX)).ToString("WE") + " - Y: " + SexagesimalAngle.FromDouble(Convert.ToDecimal(coordY)).ToString("NS") + " ?", AppResources.yes, AppResources.no);
                        }
                        else
                        {
                            atualizar = await DisplayAlert(AppResources.alert, AppResources.updateCoordinates + " X: '" + coordX + "' Y: '" + coordY + "' ?", AppResources.yes, AppResources.no);
                        }

                        // Both answers continue to iniciaColeta. Answering yes also writes the
                        // coordinates to the parcel row and to its SPP_RESULTADOS2 rows.
                        if (atualizar)
                        {
                            App.Respondendo.PARCELA.COORD_X = coordX;
                            App.Respondendo.PARCELA.COORD_Y = coordY;
                            App.Database.UpdateTable(App.Respondendo.PARCELA);

                            // The results rows are matched on CD_MEDICAO_PLANTIO, CD_MEDICAO and
                            // CD_MEDICAO_PARCELA, so their CORD_X/CORD_Y get the same text just
                            // stored in the parcel's COORD_X/COORD_Y.
                            string where = "update SPP_RESULTADOS2 set CORD_X = '" + coordX + "' , CORD_Y= '" + coordY + "' where CD_MEDICAO_PLANTIO = " + App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO + " and CD_MEDICAO        = " + App.Respondendo.MEDICAO.CD_MEDICAO + " and CD_MEDICAO_PARCELA =" + App.Respondendo.PARCELA.CD_MEDICAO_PARCELA;
                            App.Database.ExecuteEscalar<SPP_RESULTADOS2>(where);                            
                            iniciaColeta();
                        }
                        else
                        {                       
                            iniciaColeta();
                        }
                    }
                    else
                    {
                        // Without coordinates the user decides whether to collect anyway.
                        // Declining clears the selection so the same row can be tapped again.
                        if (await DisplayAlert(AppResources.alert, AppResources.gpsCoord + " ", AppResources.yes, AppResources.no))
                        {
                            iniciaColeta();
                        }
                        else 
                        {
                            lsParcelas.SelectedItem = null;
                        }
                        
                    }
                }
                catch
                {
                    lsParcelas.SelectedItem = null;
                }
            }
        }

        /// <summary>
        /// Opens VariaveisPage for the current measurement only when validaIntensidade passes;
        /// otherwise it shows messageErrorFator. Because it is async void, callers go on without
        /// waiting for navigation.
        /// </summary>
        private async void iniciaColeta()
        {
            if (validaIntensidade())
            {
                var par = new VariaveisPage(false) { BindingContext = App.Respondendo.MEDICAO };
                await this.Navigation.PushAsync(par);
            }
            else
            {
                await App.Navegador.DisplayAlert(AppResources.alert, AppResources.messageErrorFator, AppResources.ok);
            }
        }

        /// <summary>
        /// Returns true when the objective has no intensity-height item. It returns false only when
        /// such an item exists with VLR_FATOR 0: a factor of 0 blocks collection, while 1.5 lets it
        /// through.
        /// </summary>
        private bool validaIntensidade()
        {
            var retorno = bo.getSppItensMedIntensidadeAltura(App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO);

            if (retorno.isEmptyOrNull())
            {
                return true;
            }
            else
            {
                return retorno.VLR_FATOR != 0;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Makes sure location permission is granted and starts continuous listening if it is not
        /// already running. With permission, it waits for a first fix, shows it, and subscribes
        /// Locator_PositionChanged for later updates. OnAppearing calls it without awaiting.
        /// </summary>
        public async void getlocation()
        {
            var status = PermissionStatus.Unknown;

            status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();

            if (status != PermissionStatus.Granted)
            {
                // Permission is requested at most once per call. After a refusal, status is not
                // Granted and all three labels end up empty.
                status = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();
            }

            IGeolocator locator = CrossGeolocator.Current;

            if (locator.IsGeolocationEnabled)
            {
                // Asks for 50 m accuracy. Updates come at least 1000 ms and 10 m apart, without
                // heading.
                locator.DesiredAccuracy = 50;

                // Listening runs on the shared CrossGeolocator.Current, so it is started only when
                // it is not already on.
                if (!locator.IsListening)
                {
                    await locator.StartListeningAsync(TimeSpan.FromMilliseconds(1000), 10, false);
                }

                if (!locator.IsGeolocationAvailable)
                {
                    lbStatusGeo.Text = AppResources.gpsOff;
                }
                else
                {
                    string cordX = string.Empty;
                    string cordY = string.Empty;
                    string statusGPS = string.Empty;

                    if (status == PermissionStatus.Granted)
                    {
                        // GetPositionAsync waits up to 10 s for a fix, and the change handler is
                        // attached only after that fix arrives.
                        position = await locator.GetPositionAsync(TimeSpan.FromMilliseconds(10000));
                        locator.PositionChanged += Locator_PositionChanged;
                        // X is taken from the longitude and Y from the latitude, printed with
                        // usCulture so the separator is '.' and LsParcelas_ItemSelected can parse
                        // it back.
                        cordX = position.Longitude.ToString(usCulture);
                        cordY = position.Latitude.ToString(usCulture);

                        if (objetivoMedicao != null && objetivoMedicao.FLAG_TIPO_COORDENADA == FLAG_TIPO_COORDENADA_VALUES.minutos)
                        {
                            cordX = SexagesimalAngle.FromDouble(Convert.ToDecimal(position.Longitude)).ToString("WE");
                            cordY = SexagesimalAngle.FromDouble(Convert.ToDecimal(position.Latitude)).ToString("NS");
                        }

                        // The status line shows the time of the fix, converted to local time.
                        statusGPS = position.Timestamp.ToLocalTime().ToString();
                    }

                    // This is also reached when permission was refused; the labels then receive
                    // empty strings.
                    lbCordX.Text = cordX;
                    lbCordY.Text = cordY;
                    lbStatusGeo.Text = statusGPS;
                }
            }
            else
            {
                lbStatusGeo.Text = AppResources.gpsOff;
            }
        }

        /// <summary>
        /// Keeps the labels up to date with each listener update, using the same decimal or
        /// sexagesimal choice as getlocation.
        /// </summary>
        private void Locator_PositionChanged(object sender, PositionEventArgs e)
        {
            var position = e.Position;

            if (objetivoMedicao != null && objetivoMedicao.FLAG_TIPO_COORDENADA == FLAG_TIPO_COORDENADA_VALUES.minutos)
            {
                lbCordX.Text = SexagesimalAngle.FromDouble(Convert.ToDecimal(position.Longitude)).ToString("WE");
                lbCordY.Text = SexagesimalAngle.FromDouble(Convert.ToDecimal(position.Latitude)).ToString("NS");
            }
            else
            {
                // No culture is given here, so the separator may be ','. Replacing it gives '.',
                // e.g. "-40,3000476" becomes "-40.3000476", which parses with usCulture.
                lbCordX.Text = position.Longitude.ToString().Replace(",", ".");
                lbCordY.Text = position.Latitude.ToString().Replace(",", ".");
            }

            lbStatusGeo.Text = position.Timestamp.ToLocalTime().ToString();
        }

        protected override void OnDisappearing()
        {
        }

        /// <summary>
        /// Recreates bo and, when BindingContext is exactly an SPP_MEDICOES (the type comparison
        /// rejects subclasses), sets the title and loads the list. It then sets the add button's
        /// visibility from the user's flag and refreshes the location. This runs every time the
        /// page comes back to the top.
        /// </summary>
        protected async override void OnAppearing()
        {
            bo = new ParcelaPageBO();
            if (typeof(SPP_MEDICOES) == this.BindingContext.GetType())
            {
                // The cast only runs on a worker thread; execution resumes afterwards before Title
                // and lbTitulo are set.
                var med = await Task.Run(() => (SPP_MEDICOES)BindingContext);

                Title = med.LINHATALHAO;
                lbTitulo.Text = med.LINHATALHAO;
                ExibeListaParcelas(med);
            }
            
            var cdUsuario = Convert.ToInt32(App.preferencias.obtemPreferencia("CDUSUARIO", ""));
            var usuario = App.Database.Get<SEG_USUARIO>().Where(a => a.CD_USUARIO == cdUsuario).FirstOrDefault();

            if (!usuario.isEmptyOrNull())
            {
                // The add button is visible only for users with FLAG_ADD_REMOVE_PARCELA sim; a
                // missing user row hides it.
                btnNovaParcela.IsVisible = usuario.FLAG_ADD_REMOVE_PARCELA == FLAG_ADD_REMOVE_PARCELA_VALUES.sim;
            }
            else
            {
                btnNovaParcela.IsVisible = false;
            }

            getlocation();
        }

        /// <summary>
        /// Reloads listaParcelas with the parcels of the measurement's CD_MEDICAO_PLANTIO, ordered
        /// by NRO_PARCELA_INT. Removed parcels are included only while cbExibeRemovidos is checked.
        /// It then rebuilds LISTA_PARCELA and lista_parcelas_finalizadas. Being static and async
        /// void, it is not awaited by OnAppearing or the checkbox handler.
        /// </summary>
        public static async void ExibeListaParcelas(SPP_MEDICOES medicoes)
        {
            // Reads the checkbox of the most recently constructed page, which must exist before
            // this is called.
            if (cbExibeRemovidos.Checked)
            {
                listaParcelas = await Task.Run(() =>
                {
                    listaParcelas = new ObservableCollection<SPP_MEDICOES_PARCELAS>(
                        (from a in App.Database.Get<SPP_MEDICOES_PARCELAS>()
                         where a.CD_MEDICAO_PLANTIO == medicoes.CD_MEDICAO_PLANTIO
                         orderby a.NRO_PARCELA_INT
                         select a).ToList());

                    return listaParcelas;
                });
            }
            else
            {
                // Leaves out parcels whose FLAG_ACAO_PARCELA is remove.
                listaParcelas = await Task.Run(() =>
                {
                    listaParcelas = new ObservableCollection<SPP_MEDICOES_PARCELAS>(
                        (from a in App.Database.Get<SPP_MEDICOES_PARCELAS>()
                         where a.CD_MEDICAO_PLANTIO == medicoes.CD_MEDICAO_PLANTIO
                         && a.FLAG_ACAO_PARCELA != FLAG_ACAO_PARCELA_VALUES.remove
                         orderby a.NRO_PARCELA_INT
                         select a).ToList());

                    return listaParcelas;
                });
            }
            // For example, parcels with CD_PARCELA 12 and 34 give "0,12,34", and an empty list
            // gives "0".
            string lista = await Task.Run(() =>
            {
                LISTA_PARCELA = "0";
                foreach (var item in listaParcelas)
                {
                    LISTA_PARCELA += "," + item.CD_PARCELA;
                }

                return LISTA_PARCELA;
            });
            // The new collection is assigned between BeginRefresh and EndRefresh, so the refresh
            // indicator stays on while the finished list is computed.
            lsParcelas.BeginRefresh();
            lsParcelas.ItemsSource = listaParcelas;
            LISTA_PARCELA = lista;
            // For example, parcel 12 with "S" and parcel 34 with "N" give ["12"], which the
            // toolbar map request uses as its highlighted values.
            lista_parcelas_finalizadas = await Task.Run(() =>
            {
                var listp = from a in listaParcelas
                            where a.FLAG_FINALIZADO == "S"
                            select a;

                List<string> lista_f = new List<string>();

                foreach (var item in listp)
                {
                    lista_f.Add(item.CD_PARCELA.ToString());
                }

                return lista_f;
            });
            lsParcelas.EndRefresh();
        }

        /// <summary>
        /// Filters the full listaParcelas by a case-insensitive substring of eBusca.Text in
        /// NRO_PARCELA; empty text matches every row. The result is a new List, so listaParcelas
        /// keeps all rows. For example, "1" matches "1", "10" and "21".
        /// </summary>
        private void EBusca_TextChanged(object sender, TextChangedEventArgs e)
        {
            lsParcelas.BeginRefresh();
            var lsFiltro = from x in listaParcelas
                           where x.NRO_PARCELA.ToLower().Contains(eBusca.Text.ToLower())
                           select x;
            lsParcelas.ItemsSource = lsFiltro.ToList();
            lsParcelas.EndRefresh();
        }

        /// <summary>
        /// One row of lsParcelas. It binds the item's ICONE and LINHA* properties and adds context
        /// actions: open the map for this parcel, edit, remove (flagged users only) and reactivate.
        /// Each action receives the row's SPP_MEDICOES_PARCELAS through a CommandParameter bound to
        /// the item.
        /// </summary>
        public class ItemParcelaCell : ViewCell
        {
            StackLayout layout;
            /// <summary>
            /// Sets isRemoverParcela on the parcel before opening EdicaoParcela with it, so that
            /// page receives the parcel with the flag already set.
            /// </summary>
            private void removerParcela(SPP_MEDICOES_PARCELAS medicaoParcela)
            {
                medicaoParcela.isRemoverParcela = true;
                EdicaoParcela page = new EdicaoParcela(medicaoParcela);
                App.Navegador.PushAsync(page);
            }

            public ItemParcelaCell()
            {
                var abrirMapa = new MenuItem { Text = AppResources.openNorbebex };
                var geoPosition = new MenuItem { Text = AppResources.editPlot };
                var remove = new MenuItem { Text = AppResources.remove };
                var active = new MenuItem { Text = AppResources.active };

                // Builds the same kind of request for a single parcel. The primary layer is
                // filtered to this CD_PARCELA, and render_values holds the code only when the
                // parcel is finished, otherwise "0": finished parcel 12 gives ["12"], an
                // unfinished one gives ["0"].
                abrirMapa.IsDestructive = true;
                abrirMapa.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                abrirMapa.Clicked += delegate (object sender, EventArgs e)
                {
                    var lsp = (SPP_MEDICOES_PARCELAS)((MenuItem)sender).CommandParameter;
                    var listaParcela = new List<string>();
                    var teste = lsp.FLAG_FINALIZADO == "S" ? lsp.CD_PARCELA.ToString() : "0";
                    listaParcela.Add(teste);

                    iDevice iDevice = DependencyService.Get<iDevice>();
                    norbebexJSON gsgJson = new norbebexJSON();
                    gsgJson.application_id = "NORBEBEX_ANALYTICS";
                    gsgJson.user_id = App.usuarioLogado.cdUsuario;
                    gsgJson.environment = "PRD";
                    if (App.Respondendo.MEDICAO.CD_UNIDADE_OPERACIONAL != 0)
                    {
                        gsgJson.application_key = App.Respondendo.MEDICAO.CD_UNIDADE_OPERACIONAL.ToString();
                    }
                    List<renderValuesJson> listaRender = new List<renderValuesJson>();
                    listaRender.Add(new renderValuesJson { values = listaParcela, color = "#3539d0" });
                    gsgJson.display = new norbebexDisplayJSON { title = AppResources.selecioneAParcela };
                    gsgJson.action = "SELECT";
                    gsgJson.tools = new[] { "GEOCODE", "GOTO" };
                    gsgJson.primary_layer = new norbebexLayerJSON
                    {
                        visible = "S",
                        where_clause = "CD_PARCELA = " + lsp.CD_PARCELA,
                        symbology = new simbologyJson
                        {
                            symbology_option = "UNIQUE_VALUE",
                            renderer = new rendererJson
                            {
                                field = "CD_PARCELA",
                                color = "#c0392b",
                                render_values = listaRender
                            }
                        }
                    };
                    gsgJson.additional_layer = new norbebexLayerJSON
                    {
                        visible = "S",
                        where_clause = "CD_USO_SOLO = " + App.Respondendo.MEDICAO.CD_USO_SOLO
                    };
                    gsgJson.select_option = new norbebexOptionJSON
                    {
                        label = AppResources.parcelaN + " {NRO_PARCELA}",
                        return_field = "CD_PARCELA",
                        max_records = 1,
                        spatial_validation_tolerance = 10,
                        spatial_validation = "N"
                    };

                    
                    string sJson = JsonConvert.SerializeObject(gsgJson, Formatting.Indented);
                    iDevice.OpenAppNorbebex(sJson);
                };
                ContextActions.Add(abrirMapa);

                geoPosition.IsDestructive = true;
                geoPosition.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                // Editing is allowed when the parcel is not a re-measurement (FLAG_REMEDICAO "N")
                // or when either coordinate is still "0". Otherwise messageErrorRemesuarement is
                // shown.
                geoPosition.Clicked += delegate (object sender, EventArgs e)
                {
                    var lsp = (SPP_MEDICOES_PARCELAS)((MenuItem)sender).CommandParameter;
                    if (lsp.FLAG_REMEDICAO == "N" || lsp.COORD_X == "0" || lsp.COORD_Y == "0")
                    {
                        EdicaoParcela page = new EdicaoParcela(lsp);
                        App.Navegador.PushAsync(page);
                    }
                    else
                    {
                        App.Navegador.DisplayAlert(AppResources.alert, AppResources.messageErrorRemesuarement, AppResources.ok);
                    }
                };
                ContextActions.Add(geoPosition);

                //remover parcela
                var cdUsuario = Convert.ToInt32(App.preferencias.obtemPreferencia("CDUSUARIO", ""));
                // The remove action is added only for users whose FLAG_ADD_REMOVE_PARCELA is sim.
                // The user row is read each time the template constructs a cell.
                if (!(from a in App.Database.Get<SEG_USUARIO>() where a.CD_USUARIO == cdUsuario select a).FirstOrDefault().isEmptyOrNull()
                    && (from a in App.Database.Get<SEG_USUARIO>() where a.CD_USUARIO == cdUsuario select a).FirstOrDefault().FLAG_ADD_REMOVE_PARCELA == FLAG_ADD_REMOVE_PARCELA_VALUES.sim)
                {
                    remove.IsDestructive = true;
                    remove.SetBinding(MenuItem.CommandParameterProperty, new Binding(". "));
                    remove.Clicked += async delegate (object sender, EventArgs e)
                    {
                        var lsp = (SPP_MEDICOES_PARCELAS)((MenuItem)sender).CommandParameter;

                        // Re-measurement parcels (FLAG_REMEDICAO "S") cannot be removed.
                        if (lsp.FLAG_REMEDICAO == "S") {
                            await App.Navegador.DisplayAlert(AppResources.alert, AppResources.invalidDeleteParcelType, AppResources.ok);
                        }
                        else {
                            removerParcela(lsp);
                        }
                    };
                    ContextActions.Add(remove);
                }

                active.IsDestructive = true;
                active.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                active.Clicked += async delegate (object sender, EventArgs e)
                {
                    SPP_MEDICOES_PARCELAS medicaoParcela = (SPP_MEDICOES_PARCELAS)((MenuItem)sender).CommandParameter;
                    // Reactivation needs a finished parcel none of whose enviado results has
                    // FLAG_ENVIADO "S". Once any result has been sent, amostraNaoFinalizada is
                    // shown instead.
                    if (medicaoParcela.FLAG_FINALIZADO == "S" && medicaoParcela.enviado.Count(a => a.FLAG_ENVIADO == "S") == 0)
                    {
                        medicaoParcela.FLAG_FINALIZADO = "N";
                        // A save error is only shown to the user; the flow still goes on to make
                        // the parcel current and open VariaveisPage.
                        try
                        {
                            App.Database.UpdateTable(medicaoParcela);
                            // atualizao as parcelas feitas para preencher no cabecalho da lista de parcelas
                            String query = "update SPP_MEDICOES set NUM_PARCELAS_REAL= " + App.Respondendo.MEDICAO.NUM_PARCELAS_REAL + " where SPP_MEDICOES.CD_MEDICAO_PLANTIO= " + App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO;
                            // Writes the in-memory NUM_PARCELAS_REAL of App.Respondendo.MEDICAO,
                            // unchanged, to every SPP_MEDICOES row with that CD_MEDICAO_PLANTIO.
                            App.Database.ExecuteEscalar<SPP_MEDICOES>(query);
                        }
                        catch (Exception err) 
                        {                                
                            await App.Navegador.DisplayAlert(AppResources.alert, err.Message, AppResources.ok);
                        }

                        // The reactivated parcel becomes the current one that VariaveisPage works
                        // on.
                        App.Respondendo.PARCELA = medicaoParcela;
                        App.Respondendo.PARCELA.COORD_X = medicaoParcela.COORD_X;
                        App.Respondendo.PARCELA.COORD_Y = medicaoParcela.COORD_Y;

                        var par = new VariaveisPage(false) { BindingContext = App.Respondendo.MEDICAO };
                        await App.Navegador.Navigation.PushAsync(par);
                    }
                    else
                    {
                        await App.Navegador.DisplayAlert(AppResources.alert, AppResources.amostraNaoFinalizada, AppResources.ok);
                    }
                };
                ContextActions.Add(active);

                Image imgR = new Image { WidthRequest = 32, HeightRequest = 32, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.StartAndExpand };
                // The icon and the eight text labels read their values from same-named properties
                // of the bound parcel.
                imgR.SetBinding(Image.SourceProperty, "ICONE");

                Label l1 = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, FontSize = 16, VerticalOptions = LayoutOptions.CenterAndExpand };
                l1.SetBinding(Label.TextProperty, "LINHA1");

                Label l1_1 = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.CenterAndExpand };
                l1_1.SetBinding(Label.TextProperty, "LINHA1_1");

                Label l2 = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = Color.Gray };
                l2.SetBinding(Label.TextProperty, "LINHA2");

                Label l2_2 = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = Color.Gray };
                l2_2.SetBinding(Label.TextProperty, "LINHA2_2");

                Label l3 = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = Color.Gray };
                l3.SetBinding(Label.TextProperty, "LINHA3");

                Label l3_3 = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = Color.Gray };
                l3_3.SetBinding(Label.TextProperty, "LINHA3_3");

                Label l4 = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = Color.Gray };
                l4.SetBinding(Label.TextProperty, "LINHA4");

                Label l4_4 = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = Color.Gray };
                l4_4.SetBinding(Label.TextProperty, "LINHA4_4");

                var grid = new Grid()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Star) });
                // Children.Add takes the column and then the row: the image goes to column 0 row
                // 1, the LINHA labels to column 1 and the paired _n labels to column 2, in rows 0
                // to 3. The grid adds any rows and columns that are missing.
                grid.Children.Add(imgR, 0, 1);
                grid.Children.Add(l1, 1, 0);
                grid.Children.Add(l1_1, 2, 0);
                grid.Children.Add(l2, 1, 1);
                grid.Children.Add(l2_2, 2, 1);
                grid.Children.Add(l3, 1, 2);
                grid.Children.Add(l3_3, 2, 2);
                grid.Children.Add(l4, 1, 3);
                grid.Children.Add(l4_4, 2, 3);

                layout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Children = { grid } };
                View = layout;
            }

            /// <summary>
            /// Copies the context to View first, then stripes the row by its index in the static
            /// listaParcelas: even rows white, odd rows light green. The index comes from the full
            /// list, not the filtered one, so rows at full positions 0 and 9 show white and then
            /// green. An item that is not found gives -1, and -1 % 2 is -1, so it is green.
            /// </summary>
            protected async override void OnBindingContextChanged()
            {
                View.BindingContext = BindingContext;
                base.OnBindingContextChanged();

                if (ParcelasPage.listaParcelas.Count > 0)
                {
                    SPP_MEDICOES_PARCELAS parcela = (SPP_MEDICOES_PARCELAS)BindingContext;

                    int item = ParcelasPage.listaParcelas.IndexOf(parcela);

                    layout.BackgroundColor = (item % 2 == 0 ? Color.FromHex("ffffff") : Color.FromHex("e6ffe6"));
                }
            }
        }
    }
}
