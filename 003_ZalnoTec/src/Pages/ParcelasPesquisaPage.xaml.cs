/*
 * Lists the plots (parcelas) of the measurement bound to the page, grouped by block, shows the
 * live GPS position under the list, and starts data collection for the plot the user picks.
 * OnAppearing loads the plots from the local database into the static listaParcelas. The nested
 * cells read that list for their layout and row colouring, and aha reads the comma list of plot
 * codes and the list of finished plots built from it. Selecting a plot stores it in
 * App.Respondendo.PARCELA, can write the shown coordinates to it, and pushes one of two variable
 * pages depending on SINGLE_TREE. Each row's context actions send a JSON map request through the
 * iDevice service, open coordinate editing, or reopen a finished plot.
 */
using ZalnoTec.Dependencias;
using ZalnoTec.Model;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ZalnoTec.Pages
{

    public class ParcelasPesquisaPage : PagePadrao
    {
        /// <summary>
        /// Used to parse and print coordinates with "." as the decimal separator, matching the
        /// labels that getlocation and Locator_PositionChanged fill with "," replaced by ".".
        /// </summary>
        CultureInfo usCulture = new CultureInfo("en-US");

        View load;
        private Label lbCordX;
        private Label lbCordY;
        private Label lbStatusGeo;

        private DateTime inicial;
        private StackLayout conteudo;
        private Map mapa;
        private Button btnNovaParcela;


        string coordX;
        string coordY;
        /// <summary>
        /// Last fix returned by GetPositionAsync in getlocation. Later updates arrive through
        /// Locator_PositionChanged and go straight to the labels instead.
        /// </summary>
        Plugin.Geolocator.Abstractions.Position position;

        ListView lsParcelas;

        Button btnSalvar;

        /// <summary>
        /// Static so the nested cell classes and their menu handlers can read the plots of the
        /// current measurement. OnAppearing replaces it with a new collection on each load.
        /// </summary>
        public static ObservableCollection<SPP_MEDICOES_PARCELAS> listaParcelas = new ObservableCollection<SPP_MEDICOES_PARCELAS>();
        private string LISTA_PARCELA = "0";
        /// <summary>
        /// CD_PARCELA values, as strings, of the plots whose FLAG_FINALIZADO is "S". It is filled
        /// in OnAppearing and sent by aha as the values to highlight.
        /// </summary>
        private List<string> lista_parcelas_finalizadas;

        public ParcelasPesquisaPage()
        {

            lsParcelas = new ListView(ListViewCachingStrategy.RecycleElement)
            {

                VerticalOptions = LayoutOptions.FillAndExpand,
                IsGroupingEnabled = true,
                HasUnevenRows = true,
                GroupHeaderTemplate = new DataTemplate(typeof(GrupoItemParcela))

            };

            btnSalvar = new Button
            {
                Text = Resx.AppResources.salvarEContinuar,
                HeightRequest = 80,
                BorderRadius = 5,
                BackgroundColor = Color.FromHex("374E6F"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
            };

            // The toolbar button calls aha, which sends every plot of the measurement to the map
            // app in one request.
            ToolbarItem teste = new ToolbarItem("Norbebex", "btnmapa.png", aha, ToolbarItemOrder.Default, 0);
            this.ToolbarItems.Add(teste);


            lbCordX = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
            };
            lbCordY = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
            };
            lbStatusGeo = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
            };


            lsParcelas = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsGroupingEnabled = true,
                HasUnevenRows = true,
                GroupHeaderTemplate = new DataTemplate(typeof(GrupoItemParcela))
            };
            // Rows are ItemParcelaCell and group headers are GrupoItemParcela. With
            // RecycleElement, cells are reused and rebound, so per-item work belongs in
            // OnBindingContextChanged.
            lsParcelas.ItemTemplate = new DataTemplate(typeof(ItemParcelaCell));
            // Selection starts collection for a plot; see LsParcelas_ItemSelected.
            lsParcelas.ItemSelected += LsParcelas_ItemSelected;
            lsParcelas.HasUnevenRows = true;


            mapa = new Map(MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(-20.3044106, -40.3000476), Distance.FromKilometers(10))) { IsShowingUser = true };
            mapa.HeightRequest = 200;
            mapa.HasZoomEnabled = false;
            mapa.HasScrollEnabled = false;
            mapa.VerticalOptions = LayoutOptions.FillAndExpand;
            mapa.HorizontalOptions = LayoutOptions.FillAndExpand;
            mapa.MapType = MapType.Street;



            btnNovaParcela = new Button { Text = "+" };
            btnNovaParcela.MinimumHeightRequest = 80;
            btnNovaParcela.MinimumWidthRequest = 80;

            btnNovaParcela.FontSize = 50;
            btnNovaParcela.TextColor = Color.White;
            btnNovaParcela.BackgroundColor = Color.LightGreen;
            btnNovaParcela.HorizontalOptions = LayoutOptions.FillAndExpand;
            btnNovaParcela.VerticalOptions = LayoutOptions.FillAndExpand;
            btnNovaParcela.BorderRadius = 50;

            btnNovaParcela.Clicked += BtnNovaMedicao_Clicked;

            load = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                    {
                        new ActivityIndicator
                        {
                            IsRunning = true,

                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                        },

                        new Label
                        {
                            HorizontalTextAlignment =  TextAlignment.Center,
                            Text = Resx.AppResources.wait
                        }

                    }
            };

            conteudo = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    lsParcelas,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.CenterAndExpand ,
                        Children =
                        {
                            new Label{ Text = Resx.AppResources.coord+" X: "},
                            lbCordX,
                            new Label{ Text = Resx.AppResources.coord+ " Y: "},
                            lbCordY,
                        }
                    },

                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.CenterAndExpand ,
                        Children =
                        {
                            lbStatusGeo,
                        }
                    },
                },

            };

            // The AbsoluteLayout lets the "+" button float over the list content instead of taking
            // a row in the stack.
            AbsoluteLayout layout = new AbsoluteLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            AbsoluteLayout.SetLayoutFlags(btnNovaParcela, AbsoluteLayoutFlags.PositionProportional);
            // With PositionProportional, 0.94/0.94 place the button near the bottom-right corner,
            // while the size stays at a fixed 80 by 80 units.
            AbsoluteLayout.SetLayoutBounds(btnNovaParcela, new Rectangle(0.94f, 0.94f, 80, 80));

            layout.Children.Add(conteudo);
            layout.Children.Add(btnNovaParcela);

            ScrollView scrollcontent = new ScrollView { Content = layout };
            scrollcontent.IsClippedToBounds = true;

            setConteudo("", scrollcontent);

            lbTitulo.IsVisible = false;


        }

        /// <summary>
        /// Opens the new-plot page modally. The push is not awaited, so the handler returns right
        /// away.
        /// </summary>
        private void BtnNovaMedicao_Clicked(object sender, EventArgs e)
        {
            NovaParcelaPage novaParcelaPage = new NovaParcelaPage();
            Navigation.PushModalAsync(novaParcelaPage, true);
        }

        /// <summary>
        /// Stores the picked plot, decides whether to save the shown GPS coordinates to it, and
        /// then calls iniciaColeta. On a refusal or an error it clears the selection, which raises
        /// this event again with a null item, and the check below ignores that call.
        /// </summary>
        private async void LsParcelas_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

            if (e.SelectedItem != null)
            {
                var selecionado = (SPP_MEDICOES_PARCELAS)e.SelectedItem;

                if (selecionado == null)
                {
                    await DisplayAlert(Resx.AppResources.faltaDados, Resx.AppResources.naoFoiSelecionadaNenhumaParcela, Resx.AppResources.ok);
                    return;
                }
                else
                {
                    try
                    {

                        // iniciaColeta and the variable pages read the plot from
                        // App.Respondendo.PARCELA, so it must be set before either of them runs.
                        App.Respondendo.PARCELA = (SPP_MEDICOES_PARCELAS)selecionado;

                        // Parses the label text and prints it back in en-US form, e.g.
                        // "-40.3000476" stays "-40.3000476" and "0" gives "0". A label whose text
                        // is null converts to 0 and leads to the else branch below.
                        this.coordX = Convert.ToString(Convert.ToDouble(lbCordX.Text, usCulture), usCulture);
                        this.coordY = Convert.ToString(Convert.ToDouble(lbCordY.Text, usCulture), usCulture);

                        // Both coordinates must be nonzero before the user is offered to save them
                        // to the plot.
                        if (this.coordX != "0" && this.coordY != "0")
                        {
                            bool response = await this.DisplayAlert(Resx.AppResources.alert, Resx.AppResources.updateCoordinates + " X: '" + this.coordX + "' Y: '" + this.coordY + "' ?", Resx.AppResources.yes, Resx.AppResources.no);
                            if (response)
                            {
                                App.Respondendo.PARCELA.COORD_X = this.coordX;
                                App.Respondendo.PARCELA.COORD_Y = this.coordY;

                                // Writes the new COORD_X and COORD_Y of the plot to the local
                                // table before collection starts.
                                App.Database.UpdateTable(App.Respondendo.PARCELA);

                                string update_file = "update SPP_RESULTADOS2 set CORD_X = '" + lbCordX.Text + "' , CORD_Y= '" + lbCordY.Text + "' where CD_MEDICAO_PLANTIO = " + App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO + " and CD_MEDICAO        = " + App.Respondendo.MEDICAO.CD_MEDICAO + " and CD_MEDICAO_PARCELA =" + App.Respondendo.PARCELA.CD_MEDICAO_PARCELA;
                                App.Database.ExecuteEscalar<SPP_RESULTADOS2>(update_file);

                                iniciaColeta();


                            }
                            else
                            {
                                iniciaColeta();
                            }
                        }
                        else
                        {

                            // With no usable position, the user can still go on without saving
                            // coordinates. Answering no clears the selection so the same plot can
                            // be picked again, because ItemSelected fires only when the selection
                            // changes.
                            if (await this.DisplayAlert(Resx.AppResources.alert, Resx.AppResources.gpsCoord + " ", Resx.AppResources.yes, Resx.AppResources.no))
                            {
                                iniciaColeta();

                            }
                            else

                                this.lsParcelas.SelectedItem = null;

                        }

                    }
                    catch (Exception erro)
                    {
                        // A parse or database error ends the flow without navigating and leaves
                        // the list with no selection.
                        this.lsParcelas.SelectedItem = null;
                    }

                }

            }
        }
        /// <summary>
        /// Chooses the collection page from the selected plot's SINGLE_TREE flag. Both pages get
        /// the measurement as their binding context. The plot itself is passed through
        /// App.Respondendo.PARCELA.
        /// </summary>
        private async void iniciaColeta()
        {
            if (App.Respondendo.PARCELA.SINGLE_TREE)
            {
                // For single-tree plots, the page also gets every single-tree plot of the
                // measurement, sorted by BLOCO, then TRATAMENTO, then SEQ. For example, block 1
                // treatment A seq 1, then block 1 treatment A seq 2, then block 1 treatment B seq
                // 1.
                App.Respondendo.listaMedicoesParcelas = listaParcelas.Where(a => a.SINGLE_TREE == true).OrderBy(x => x.BLOCO).ThenBy(y => y.TRATAMENTO).ThenBy(z => z.SEQ).ToList();
                VariaveisPesquisaPage variaveisPesquisaPage = new VariaveisPesquisaPage(false);
                variaveisPesquisaPage.BindingContext = App.Respondendo.MEDICAO;

                await Navigation.PushAsync(variaveisPesquisaPage, true);
            }
            else
            {
                VariaveisPage variaveisPage = new VariaveisPage(false);
                variaveisPage.BindingContext = App.Respondendo.MEDICAO;

                await Navigation.PushAsync(variaveisPage, true);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

        }
        /// <summary>
        /// Checks or asks for location permission, starts listening if GPS is on, and fills the
        /// coordinate and timestamp labels from one fix. It runs as async void from OnAppearing, so
        /// the page does not wait for it.
        /// </summary>
        public async void getlocation()
        {
            var status = Plugin.Permissions.Abstractions.PermissionStatus.Unknown;

            // The permission is requested only when it is not already granted. The resulting
            // status decides below whether a fix is read at all.
            status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
            if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                status = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();
            }

            var locator = CrossGeolocator.Current;

            if (locator.IsGeolocationEnabled)
            {
                // Requested accuracy of 50 metres for the positions the locator reports.
                locator.DesiredAccuracy = 50;
                // Listening reports changes at most every 1000 ms and after moves of at least 10
                // m, without heading. The IsListening check keeps later appearances from starting
                // it again.
                if (!locator.IsListening)
                    await locator.StartListeningAsync(TimeSpan.FromMilliseconds(1000), 10, false);

                // GPS enabled but not available only sets the status text and leaves the
                // coordinate labels as they were.
                if (!locator.IsGeolocationAvailable)
                    lbStatusGeo.Text = Resx.AppResources.gpsOff;
                else
                {
                    var longitude = string.Empty;
                    var latitude = string.Empty;
                    var timeStamp = string.Empty;

                    // Without permission the three strings stay empty, so the labels below are
                    // cleared.
                    if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {

                        // Waits up to 10 s for a first fix; without one the labels stay empty.
                        try
                        {
                            this.position = await locator.GetPositionAsync(TimeSpan.FromMilliseconds(10000));
                            // The handler is attached on each OnAppearing that gets a fix and
                            // detached in OnDisappearing, so the page holds one subscription.
                            locator.PositionChanged += Locator_PositionChanged;
                            // The culture-dependent ToString may use a comma, e.g. "-40,3000476"
                            // becomes "-40.3000476", so LsParcelas_ItemSelected can parse it with
                            // en-US.
                            longitude = this.position.Longitude.ToString().Replace(",", ".");
                            latitude = this.position.Latitude.ToString().Replace(",", ".");
                            timeStamp = this.position.Timestamp.ToLocalTime().ToString();
                        }
                        catch (TaskCanceledException)
                        {
                        }

                    }


                    // Longitude goes in the X label and latitude in the Y label.
                    lbCordX.Text = longitude;
                    lbCordY.Text = latitude;
                    lbStatusGeo.Text = timeStamp;
                }
            }
            else
            {
                lbStatusGeo.Text = Resx.AppResources.gpsOff;
            }



        }
        /// <summary>
        /// Keeps the labels in step with each reported move, using the same formatting as
        /// getlocation so the selection handler can parse them.
        /// </summary>
        private void Locator_PositionChanged(object sender, PositionEventArgs e)
        {

            Plugin.Geolocator.Abstractions.Position position = e.Position;

            lbCordX.Text = position.Longitude.ToString().Replace(",", ".");
            lbCordY.Text = position.Latitude.ToString().Replace(",", ".");
            lbStatusGeo.Text = position.Timestamp.ToLocalTime().ToString();


        }

        /// <summary>
        /// Detaches the position handler so a hidden page does not keep updating its labels.
        /// </summary>
        protected override void OnDisappearing()
        {
            CrossGeolocator.Current.PositionChanged -= Locator_PositionChanged;
        }

        /// <summary>
        /// When the binding context is a measurement, this loads its plots, fills the grouped list
        /// and builds the two lists used by aha. It then sets the new-plot button for the app mode
        /// and starts location updates.
        /// </summary>
        protected override async void OnAppearing()
        {
            // Loading only happens when the page is bound to an SPP_MEDICOES. With any other
            // context type only the button and location steps run.
            if (typeof(SPP_MEDICOES) == this.BindingContext.GetType())
            {
                // BeginRefresh shows the list's refreshing state until EndRefresh after all the
                // lists are built.
                lsParcelas.BeginRefresh();



                SPP_MEDICOES med = await Task<SPP_MEDICOES>.Run(() =>
                   {
                       SPP_MEDICOES medica = (SPP_MEDICOES)BindingContext;
                       return medica;

                   });




                // The measurement's LINHATALHAO becomes both the page title and the PagePadrao
                // title label, which the constructor hid.
                Title = med.LINHATALHAO;
                lbTitulo.Text = med.LINHATALHAO;

                // Reads all plots from the database and keeps those of this measurement's
                // CD_MEDICAO_PLANTIO, ordered by NRO_PARCELA. The static field is set before
                // ItemsSource, because new cells read it in their constructors.
                listaParcelas = await Task<ObservableCollection<SPP_MEDICOES_PARCELAS>>.Run(() =>
               {
                   listaParcelas = new ObservableCollection<SPP_MEDICOES_PARCELAS>(App.Database.Get<SPP_MEDICOES_PARCELAS>()
                .Where(a => a.CD_MEDICAO_PLANTIO == med.CD_MEDICAO_PLANTIO).OrderBy(a => a.NRO_PARCELA).ToList());
                   return listaParcelas;
               });




                // Groups the plots by BLOCO for the grouped ListView. For example, plots with
                // blocks "2", "1", "1" become group "1" with two plots and group "2" with one.
                // GrupoItemParcela shows each group's Key.
                var listaaux = await Task<IEnumerable<Grupo<string, SPP_MEDICOES_PARCELAS>>>.Run(() =>
               {

                   // The grouping is a deferred LINQ query over the loaded collection. It is run
                   // when the ListView enumerates ItemsSource.
                   return listaParcelas.OrderBy(item => item.BLOCO).GroupBy(item => item.BLOCO).Select(grupos => new Grupo<string, SPP_MEDICOES_PARCELAS>(grupos.Key, grupos));

               });

                // LISTA_PARCELA starts again from "0" on each appearance, then takes the plot
                // codes, e.g. "0,11,12". The leading "0" keeps the IN clause valid when there are
                // no plots.
                var teste = await Task<string>.Run(() =>
              {
                  LISTA_PARCELA = "0";
                  foreach (var item in listaParcelas)
                  {
                      LISTA_PARCELA = LISTA_PARCELA + ',' + item.CD_PARCELA;
                  }

                  return LISTA_PARCELA;
              });

                // Setting ItemsSource creates the cells, so listaParcelas must already hold this
                // measurement's plots at this point.
                lsParcelas.ItemsSource = listaaux;
                LISTA_PARCELA = teste;

                // Collects the CD_PARCELA values of plots with FLAG_FINALIZADO "S". For example,
                // plots 11 (S) and 12 (N) give ["11"].
                var listaAuxParcelas = await Task<List<string>>.Run(() =>
               {

                   var finalizados = listaParcelas.Where(a => a.FLAG_FINALIZADO == "S");

                   List<string> aux = new List<string>();
                   foreach (var item in finalizados)
                   {
                       aux.Add(item.CD_PARCELA.ToString());

                   }


                   return aux;

               });
                lista_parcelas_finalizadas = listaAuxParcelas;

               
               
                this.lsParcelas.EndRefresh();
            }




            // The floating "+" button is shown only when Constantes.MODOAPP equals MODO_QUALIDADE.
            if (Constantes.MODOAPP == Constantes.MODO_QUALIDADE)
            {
                btnNovaParcela.IsVisible = true;
            }
            else
                btnNovaParcela.IsVisible = false;



            // Runs on every appearance, whether or not plots were loaded.
            getlocation();





        }

   
        

        delegate void teste();
        /// <summary>
        /// Sends all plots of the measurement to the external map app as one indented JSON request.
        /// The primary layer filter is the LISTA_PARCELA list built in OnAppearing, and the
        /// finished plots get their own colour. App.Respondendo.MEDICAO must be set, since its unit
        /// and land-use codes are read here.
        /// </summary>
        void aha()
        {
            iDevice iDevice = DependencyService.Get<iDevice>();

            norbebexJSON textJson = new norbebexJSON()
            {
                application_id = "NORBEBEX_ANALYTICS",
                user_id = App.usuarioLogado.cdUsuario,
                environment = "PRD",
            };

            // Finished plot codes from OnAppearing. They become the values of the one render entry
            // below.
            List<string> valores = lista_parcelas_finalizadas;

            // Each code in valores is drawn in the entry's colour. The other plots of the layer
            // get the renderer's own colour.
            List<renderValuesJson> rendervalues = new List<renderValuesJson>()
                                                {
                                                    new renderValuesJson()
                                                    {
                                                        values = valores,
                                                        color = "#3539d0"
                                                    }
                                                };


            textJson.display = new norbebexDisplayJSON()
            {
                title = Resx.AppResources.selecioneAParcela
            };

            var unidadeOP = App.Respondendo.MEDICAO.CD_UNIDADE_OPERACIONAL;
            // The operating unit code of the current measurement goes in as application_key.
            textJson.application_key = App.Respondendo.MEDICAO.CD_UNIDADE_OPERACIONAL.ToString();
            textJson.action = "SELECT";
            textJson.tools = new string[]
            {
                  "GEOCODE",
                  "GOTO",

            };


            // With LISTA_PARCELA "0,11,12", the filter becomes "CD_PARCELA IN (0,11,12)".
            textJson.primary_layer = new norbebexLayerJSON()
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
                        render_values = rendervalues
                    }
                }
            };

            // The second layer is filtered by the land-use code of the current measurement.
            textJson.additional_layer = new norbebexLayerJSON()
            {
                visible = "S",
                where_clause = "CD_USO_SOLO = " + App.Respondendo.MEDICAO.CD_USO_SOLO,
            };

            // The selection returns CD_PARCELA for at most one record. The label text carries a
            // "{NRO_PARCELA}" placeholder next to the resource text.
            textJson.select_option = new norbebexOptionJSON()
            {
                label = Resx.AppResources.parcelaN + " {NRO_PARCELA}",
                return_field = "CD_PARCELA",
                max_records = 1,
                spatial_validation_tolerance = 10,
                spatial_validation = "N"

            };

            var json = Newtonsoft.Json.JsonConvert.SerializeObject(textJson, Newtonsoft.Json.Formatting.Indented);


            // The finished JSON string is handed to the platform service from DependencyService.
            iDevice.OpenAppNorbebex(json);
        }


        /// <summary>
        /// Header cell for one BLOCO group. Its label binds to the group's Key.
        /// </summary>
        public class GrupoItemParcela : ViewCell
        {
          

          

            public GrupoItemParcela()
            {
                var texto = new Label()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 18
                };

                texto.SetBinding(Label.TextProperty, new Binding("Key"));


                var grupoInterno = new StackLayout
                {
                    BackgroundColor = Color.FromHex("C0D5D8"),
                    Padding = new Thickness(5, 0, 5, 2),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 60,
                    Children = { texto }
                };


                View = grupoInterno;
            }
            /// <summary>
            /// Passes the group to the inner view so the Key binding resolves against it.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                View.BindingContext = BindingContext;



                base.OnBindingContextChanged();

            }


        }
        /// <summary>
        /// Row cell for one plot. It has three context actions, and its layout depends on whether
        /// any loaded plot has VERIFICA_PESQUISA.
        /// </summary>
        public class ItemParcelaCell : ViewCell
        {
            /// <summary>
            /// Assigned at the end of the constructor and used in OnBindingContextChanged to colour
            /// alternate rows.
            /// </summary>
            StackLayout layout;
            public ItemParcelaCell()
            {
                // The three menu items are: map the plot, edit its coordinates, and reopen it
                // after it was finished.
                var mapear = new MenuItem
                {
                    Text = Resx.AppResources.openNorbebex,
                };

                var editar = new MenuItem
                {
                    Text = Resx.AppResources.editcoordinate,
                };


                var ativar = new MenuItem
                {
                    Text = Resx.AppResources.active,
                };

                mapear.IsDestructive = true;
                // Binding "." makes the menu's CommandParameter the plot bound to the row, so each
                // handler casts it back to SPP_MEDICOES_PARCELAS.
                mapear.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                mapear.Clicked += (sender, e) =>
                {
                    var medicao = (SPP_MEDICOES_PARCELAS)((MenuItem)sender).CommandParameter;


                    List<string> aux = new List<string>();
                    string parcela;
                    // Only a finished plot puts its own code in the highlight values. Otherwise
                    // "0" goes in, so the plot's code is not among the highlighted values.
                    if (medicao.FLAG_FINALIZADO == "S")
                        parcela = medicao.CD_PARCELA.ToString();
                    else
                        parcela = "0";

                    aux.Add(parcela);



                    iDevice iDevice = DependencyService.Get<iDevice>();



                    norbebexJSON textJson = new norbebexJSON()
                    {
                        application_id = "NORBEBEX_ANALYTICS",
                        user_id = App.usuarioLogado.cdUsuario,
                        environment = "PRD",
                    };


                    var unidadeOP = App.Respondendo.MEDICAO.CD_UNIDADE_OPERACIONAL;
                    textJson.application_key = App.Respondendo.MEDICAO.CD_UNIDADE_OPERACIONAL.ToString();
                    List<renderValuesJson> rendervalues = new List<renderValuesJson>()
                    {
                        new renderValuesJson()
                        {
                            values = aux,
                            color = "#3539d0"
                        }
                    };


                    textJson.display = new norbebexDisplayJSON()
                    {
                        title = Resx.AppResources.selecioneAParcela,
                    };

                    textJson.action = "SELECT";
                    textJson.tools = new string[]
                    {
                        "GEOCODE",
                        "GOTO",

                    };

                    // Same request shape as aha, but the primary layer is filtered to this one
                    // plot, e.g. "CD_PARCELA = 11".
                    textJson.primary_layer = new norbebexLayerJSON()
                    {
                        visible = "S",
                        where_clause = "CD_PARCELA = " + medicao.CD_PARCELA,
                        symbology = new simbologyJson
                        {
                            symbology_option = "UNIQUE_VALUE",
                            renderer = new rendererJson
                            {
                                field = "CD_PARCELA",
                                color = "#c0392b",
                                render_values = rendervalues
                            }
                        }
                    };

                    textJson.additional_layer = new norbebexLayerJSON()
                    {
                        visible = "S",
                        where_clause = "CD_USO_SOLO = " + App.Respondendo.MEDICAO.CD_USO_SOLO,
                    };

                    textJson.select_option = new norbebexOptionJSON()
                    {
                        label = Resx.AppResources.parcelaN + " {NRO_PARCELA}",
                        return_field = "CD_PARCELA",
                        max_records = 1,
                        spatial_validation_tolerance = 10,
                        spatial_validation = "N"

                    };

                    var json = Newtonsoft.Json.JsonConvert.SerializeObject(textJson, Newtonsoft.Json.Formatting.Indented);


                    iDevice.OpenAppNorbebex(json);


                };


                ContextActions.Add(mapear);

                editar.IsDestructive = true;
                editar.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                editar.Clicked += (sender, e) =>
                  {
                      var medicao = (SPP_MEDICOES_PARCELAS)((MenuItem)sender).CommandParameter;

                      // Editing is allowed when FLAG_REMEDICAO is "N" or either coordinate is "0".
                      // For example, a remeasured plot with COORD_X "-40.3" and COORD_Y "-20.3"
                      // gets the alert. The same plot with COORD_X "0" opens EdicaoParcela.
                      if (medicao.FLAG_REMEDICAO == "N" || medicao.COORD_X == "0" || medicao.COORD_Y == "0")
                      {
                          EdicaoParcela edicaoParcela = new EdicaoParcela(medicao);
                          App.Navegador.PushAsync(edicaoParcela, true);
                      }
                      else
                      {
                          App.Navegador.DisplayAlert(Resx.AppResources.alert, Resx.AppResources.messageErrorRemesuarement, Resx.AppResources.ok);
                          return;
                      }


                  };
                ContextActions.Add(editar);


                ativar.IsDestructive = true;
                ativar.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                // Reopens a finished plot for collection when none of its enviado entries has
                // FLAG_ENVIADO "S". A plot that is not finished, or has any such entry, falls
                // through to the alert at the end.
                ativar.Clicked += async (sender, e) =>
                    {

                        SPP_MEDICOES_PARCELAS medicao = (SPP_MEDICOES_PARCELAS)((MenuItem)sender).CommandParameter;

                        if (medicao.FLAG_FINALIZADO == "S")
                        {
                            // Counts the entries of this plot marked as sent. Any count above zero
                            // keeps the plot closed.
                            var finalizados = medicao.enviado.Where(a => a.FLAG_ENVIADO == "S").Count();

                            if (finalizados == 0)
                            {
                                medicao.FLAG_FINALIZADO = "N";
                                try
                                {
                                    // After the row is saved, the next statement decrements
                                    // NUM_PARCELAS_REAL on the in-memory MEDICAO while it builds
                                    // the SQL. For example, 5 becomes 4 both in memory and in the
                                    // SET clause.
                                    App.Database.UpdateTable(medicao);

                                    // The reopened plot no longer counts as done.
                                    string auxUpdate_file = "update SPP_MEDICOES set NUM_PARCELAS_REAL= " + (App.Respondendo.MEDICAO.NUM_PARCELAS_REAL -= 1) + " where SPP_MEDICOES.CD_MEDICAO_PLANTIO= " + App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO;

                                    App.Database.ExecuteEscalar<SPP_MEDICOES>(auxUpdate_file);

                                }
                                catch (Exception aux)
                                {
                                    App.Navegador.DisplayAlert(Resx.AppResources.alert, aux.Message, Resx.AppResources.ok);


                                }

                                // These run even when the database update above failed.
                                App.Respondendo.PARCELA = medicao;
                                App.Respondendo.PARCELA.COORD_X = medicao.COORD_X;
                                App.Respondendo.PARCELA.COORD_Y = medicao.COORD_Y;


                                // Same page choice as iniciaColeta. It uses the static
                                // listaParcelas because the cell has no reference to the page.
                                if (medicao.SINGLE_TREE)
                                {
                                    App.Respondendo.listaMedicoesParcelas = ParcelasPesquisaPage.listaParcelas.Where(a => a.SINGLE_TREE == true).OrderBy(x => x.BLOCO).ThenBy(y => y.TRATAMENTO).ThenBy(z => z.SEQ).ToList();
                                    VariaveisPesquisaPage q = new VariaveisPesquisaPage(false);
                                    q.BindingContext = App.Respondendo.MEDICAO;
                                    await App.Navegador.Navigation.PushAsync(q, true);
                                }
                                else
                                {
                                    VariaveisPage q = new VariaveisPage(false);
                                    q.BindingContext = App.Respondendo.MEDICAO;
                                    await App.Navegador.Navigation.PushAsync(q, true);
                                }
                                return;

                            }
                        }

                        // Reached for plots that are not finished, or that have a sent entry.
                        App.Navegador.DisplayAlert(Resx.AppResources.alert, Resx.AppResources.amostraNaoFinalizada, Resx.AppResources.ok);


                    };
                ContextActions.Add(ativar);


                var corMultinucleada = new Image
                {
                    WidthRequest = 32,
                    HeightRequest = 32,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.StartAndExpand

                };

                // The image source binds to the plot's ICONE property.
                corMultinucleada.SetBinding(Image.SourceProperty, "ICONE");

                Label NRO_PARCELA_PESQUISA = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 20,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                NRO_PARCELA_PESQUISA.SetBinding(Label.TextProperty, "NRO_PARCELA_PESQUISA");
                Label LINHA1_1 = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                LINHA1_1.SetBinding(Label.TextProperty, "LINHA1_1");

                Label LINHA2 = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.Gray,
                };
                LINHA2.SetBinding(Label.TextProperty, "LINHA2");

                Label LINHA2_2 = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.Gray,
                };
                LINHA2_2.SetBinding(Label.TextProperty, "LINHA2_2");

                Label LINHA3 = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.Gray,
                };
                LINHA3.SetBinding(Label.TextProperty, "LINHA3");

                Label LINHA3_3 = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.Gray,

                };
                LINHA3_3.SetBinding(Label.TextProperty, "LINHA3_3");

                Grid grid = new Grid
                
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


                Label TRATAMENTO = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 20,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                TRATAMENTO.SetBinding(Label.TextProperty, "TRATAMENTO");


                Label VARIAVEIS = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.Gray,

                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                VARIAVEIS.SetBinding(Label.TextProperty, "VARIAVEIS");


                // The layout is chosen once, when the cell is built, from the plots loaded at that
                // moment. If any plot has VERIFICA_PESQUISA, the row shows TRATAMENTO and
                // VARIAVEIS. Otherwise it shows NRO_PARCELA_PESQUISA with LINHA1_1.
                if (listaParcelas.Any(x => x.VERIFICA_PESQUISA))
                {
                    StackLayout layout = new StackLayout
                    {
                        Padding = new Thickness(5, 20, 5, 20),
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.End,
                        Children = { VARIAVEIS }
                    };
                    // Grid.Children.Add takes (view, column, row). Columns and rows beyond the one
                    // defined above are added by the grid as they are used.
                    grid.Children.Add(corMultinucleada, 0, 2);
                    grid.Children.Add(TRATAMENTO, 1, 1);
                    grid.Children.Add(VARIAVEIS, 1, 2);
                    Grid.SetColumnSpan(VARIAVEIS, 2);
                    grid.Children.Add(NRO_PARCELA_PESQUISA, 2, 1);

                    grid.Children.Add(LINHA2, 1, 3);
                    grid.Children.Add(LINHA2_2, 2, 3);

                    grid.Children.Add(LINHA3, 1, 4);
                    grid.Children.Add(LINHA3_3, 2, 4);
                }
                else
                {
                    // In this layout the icon sits in column 0, row 1, and the plot number and
                    // LINHA1_1 take row 0.
                    grid.Children.Add(corMultinucleada, 0, 1);
                    grid.Children.Add(NRO_PARCELA_PESQUISA, 1, 0);
                    grid.Children.Add(LINHA1_1, 2, 0);

                    grid.Children.Add(LINHA2, 1, 1);
                    grid.Children.Add(LINHA2_2, 2, 1);

                    grid.Children.Add(LINHA3, 1, 2);
                    grid.Children.Add(LINHA3_3, 2, 2);

                }

                // The field set here is the one OnBindingContextChanged colours.
                layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,

                    Children = { grid }
                };

                View = layout;
            }

            /// <summary>
            /// Runs each time a recycled cell is rebound to another plot. It passes the plot to the
            /// view and recomputes the row colour.
            /// </summary>
            protected async override void OnBindingContextChanged()
            {

                View.BindingContext = BindingContext;

                base.OnBindingContextChanged();

                // The colour step is skipped while no plots are loaded.
                if (listaParcelas.Count > 0)
                {

                var item = (SPP_MEDICOES_PARCELAS)BindingContext;
                // The index is the plot's position in the flat NRO_PARCELA-ordered list, not its
                // position in the grouped display. It is -1 when the plot is not in the list.
                int index = listaParcelas.IndexOf(item);
                    // Even index gives white and odd index gives light green. For example, index 0
                    // is white, index 1 is green, and -1 gives -1 % 2 == -1, so green.
                    layout.BackgroundColor = (index % 2 == 0 ? Color.FromHex("ffffff") : Color.FromHex("e6ffe6"));
                }



            }
        }
    }
}
