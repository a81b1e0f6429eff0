/*
 * Lists the SPP_MEDICOES_PARCELAS rows of the current App.Respondendo.MEDICAO and shows live
 * device coordinates beneath them. Picking a row offers to store those coordinates on it, then
 * opens VariaveisPage. OnAppearing loads the list via the static ExibeListaParcelas, sets the add
 * button by the user's flag and calls getlocation. getlocation and Locator_PositionChanged fill
 * lbCordX/lbCordY, which LsParcelas_ItemSelected parses back, so the two must agree on format.
 * Static fields are shared by the page, the nested ItemParcelaCell and the toolbar map request.
 * objetivoMedicao, read once in the constructor, selects decimal or sexagesimal coordinates.
 */
using ZalnoTec.BO;
using ZalnoTec.Class;
using ZalnoTec.Dependencias;
using ZalnoTec.Model;
using ZalnoTec.Resx;
using Newtonsoft.Json;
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
using XLabs.Forms.Controls;
using CheckBox = XLabs.Forms.Controls.CheckBox;

namespace ZalnoTec.Pages
{
	public class ParcelasPage : PagePadrao
	{
		private CultureInfo usCulture = new CultureInfo("en-US");

		private View load;

		/// <summary>
		/// Null until the constructor (when a measurement is set) or OnAppearing creates it.
		/// OnAppearing creates a new one each time, and validaIntensidade uses it without checking.
		/// </summary>
		private ParcelaPageBO parcelaPageBO;

		/// <summary>
		/// Longitude text for X and latitude text for Y; the labels are the only store of the
		/// current position on this page.
		/// </summary>
		private Label lbCordX;

		private Label lbCordY;

		private Label lbStatusGeo;

		/// <summary>
		/// When this is null, or its FLAG_TIPO_COORDENADA is not minutos, all coordinate handling
		/// uses decimal degrees.
		/// </summary>
		private SPP_OBJETIVOS_MEDICAO objetivoMedicao;

		/// <summary>
		/// Static, so each new page replaces it. ExibeListaParcelas reads the latest instance.
		/// </summary>
		public static CheckBox cbExibeRemovidos;

		/// <summary>
		/// Shared with ItemParcelaCell for row striping. ExibeListaParcelas replaces the collection
		/// instead of modifying it.
		/// </summary>
		public static ObservableCollection<SPP_MEDICOES_PARCELAS> listaParcelas;

		private StackLayout conteudo;

		private Map mapa;

		private Button btnNovaParcela;

		private string coordX;

		private string coordY;

		private Plugin.Geolocator.Abstractions.Position position;

		public static ListView lsParcelas;

		private Button btnSalvar;

		/// <summary>
		/// A comma list of CD_PARCELA led by "0", e.g. "0,12,34", which is used inside an IN (...)
		/// clause; with no parcels it stays "IN (0)".
		/// </summary>
		public static string LISTA_PARCELA;

		/// <summary>
		/// The CD_PARCELA text of finished rows (FLAG_FINALIZADO "S"). It is null until
		/// ExibeListaParcelas first completes.
		/// </summary>
		public static List<string> lista_parcelas_finalizadas;

		/// <summary>
		/// Gives the statics usable values before any page exists. The ListView made here is
		/// replaced by every instance constructor.
		/// </summary>
		static ParcelasPage()
		{
			listaParcelas = new ObservableCollection<SPP_MEDICOES_PARCELAS>();
			lsParcelas = new ListView(ListViewCachingStrategy.RecycleElement)
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 200.0,
				IsRefreshing = true
			};
			LISTA_PARCELA = "0";
		}

		public ParcelasPage()
		{
			Button button = new Button
			{
				Text = AppResources.salvarEContinuar,
				HeightRequest = 80.0,
				BorderRadius = 5,
				BackgroundColor = Color.FromHex("374E6F"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End
			};
			btnSalvar = button;
			// Builds a SELECT request over all listed parcels, serializes it to indented JSON and
			// passes it to iDevice.OpenAppNorbebex. It depends on the state the latest
			// ExibeListaParcelas left in LISTA_PARCELA and lista_parcelas_finalizadas.
			ToolbarItem item = new ToolbarItem("Norbebex", "btnmapa.png", delegate
			{
				iDevice device = DependencyService.Get<iDevice>();
				norbebexJSON norbebexJSON = new norbebexJSON();
				norbebexJSON.application_id = "NORBEBEX_ANALYTICS";
				norbebexJSON.user_id = App.usuarioLogado.cdUsuario;
				norbebexJSON.environment = "PRD";
				List<renderValuesJson> list = new List<renderValuesJson>
				{
					new renderValuesJson
					{
						// Finished parcels get their own color entry inside the renderer keyed on
						// CD_PARCELA; the other parcels use the renderer's color.
						values = lista_parcelas_finalizadas,
						color = "#3539d0"
					}
				};
				norbebexJSON.display = new norbebexDisplayJSON
				{
					title = AppResources.selecioneAParcela
				};
				// application_key is set only for a nonzero CD_UNIDADE_OPERACIONAL.
				if (App.Respondendo.MEDICAO.CD_UNIDADE_OPERACIONAL != 0)
				{
					norbebexJSON.application_key = App.Respondendo.MEDICAO.CD_UNIDADE_OPERACIONAL.ToString();
				}
				norbebexJSON.action = "SELECT";
				norbebexJSON.tools = new string[2]
				{
					"GEOCODE",
					"GOTO"
				};
				// Restricts the layer to the listed parcels. LISTA_PARCELA "0,12,34" produces
				// "CD_PARCELA IN (0,12,34)".
				norbebexJSON.primary_layer = new norbebexLayerJSON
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
							render_values = list
						}
					}
				};
				norbebexJSON.additional_layer = new norbebexLayerJSON
				{
					visible = "S",
					where_clause = "CD_USO_SOLO = " + App.Respondendo.MEDICAO.CD_USO_SOLO
				};
				// One record is returned, by CD_PARCELA. Features are labelled with their
				// NRO_PARCELA, and spatial validation is "N".
				norbebexJSON.select_option = new norbebexOptionJSON
				{
					label = "Parcela nº {NRO_PARCELA}",
					return_field = "CD_PARCELA",
					max_records = 1,
					spatial_validation_tolerance = 10,
					spatial_validation = "N"
				};
				string sJson = JsonConvert.SerializeObject(norbebexJSON, Formatting.Indented);
				device.OpenAppNorbebex(sJson);
			});
			base.ToolbarItems.Add(item);
			eBusca.TextChanged += EBusca_TextChanged;
			lbCordX = new Label
			{
				FontAttributes = FontAttributes.Bold,
				FontSize = 16.0
			};
			lbCordY = new Label
			{
				FontAttributes = FontAttributes.Bold,
				FontSize = 16.0
			};
			lbStatusGeo = new Label
			{
				FontAttributes = FontAttributes.Bold,
				FontSize = 14.0
			};
			lsParcelas = new ListView(ListViewCachingStrategy.RecycleElement);
			// Rows use ItemParcelaCell. Under RecycleElement, cells are rebound to other items, so
			// their stripe color is recomputed on each binding change.
			lsParcelas.ItemTemplate = new DataTemplate(typeof(ItemParcelaCell));
			lsParcelas.ItemSelected += LsParcelas_ItemSelected;
			lsParcelas.HasUnevenRows = true;
			mapa = new Map(MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(-20.3044106, -40.3000476), Distance.FromKilometers(10.0)))
			{
				IsShowingUser = true,
				HeightRequest = 200.0,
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
				HeightRequest = (double)Device.OnPlatform(44, 44, 36),
				MinimumHeightRequest = (double)Device.OnPlatform(44, 44, 36),
				WidthRequest = (double)Device.OnPlatform(44, 44, 36),
				MinimumWidthRequest = (double)Device.OnPlatform(44, 44, 36),
				Text = "+",
				Margin = new Thickness(16.0)
			};
			btnNovaParcela.Clicked += BtnNovaMedicao_Clicked;
			cbExibeRemovidos = new CheckBox();
			Label label = new Label();
			label.Text = AppResources.questionShowRemoved;
			label.VerticalTextAlignment = TextAlignment.Center;
			label.HorizontalTextAlignment = TextAlignment.Center;
			Grid grid = new Grid();
			grid.HorizontalOptions = LayoutOptions.FillAndExpand;
			grid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1.0, GridUnitType.Star)
			});
			grid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1.0, GridUnitType.Star)
			});
			grid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1.0, GridUnitType.Star)
			});
			Grid grid2 = grid;
			grid2.Children.Add(cbExibeRemovidos, 0, 0);
			grid2.Children.Add(label, 1, 0);
			grid2.Margin = new Thickness(8.0);
			grid2.IsVisible = false;
			// Convert.ToInt32 throws on the "" default, so a CDUSUARIO preference must already be
			// stored when the page is built.
			int cdUsuario = Convert.ToInt32(App.preferencias.obtemPreferencia("CDUSUARIO", ""));
			SEG_USUARIO sEG_USUARIO = (from a in App.Database.Get<SEG_USUARIO>()
			where a.CD_USUARIO == cdUsuario
			select a).FirstOrDefault();
			// Only users with FLAG_ADD_REMOVE_PARCELA sim see the show-removed row and get the
			// reload-on-toggle handler. For everyone else the box stays hidden and unchecked,
			// which keeps removed parcels out of the list.
			if (!sEG_USUARIO.isEmptyOrNull() && sEG_USUARIO.FLAG_ADD_REMOVE_PARCELA == FLAG_ADD_REMOVE_PARCELA_VALUES.sim)
			{
				grid2.IsVisible = true;
				cbExibeRemovidos.CheckedChanged += delegate
				{
					SPP_MEDICOES sPP_MEDICOES = App.Respondendo.MEDICAO;
					if (!sPP_MEDICOES.isEmptyOrNull())
					{
						ExibeListaParcelas(sPP_MEDICOES);
					}
				};
			}
			load = new StackLayout
			{
				Children = 
				{
					(View)new ActivityIndicator
					{
						IsRunning = true,
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						VerticalOptions = LayoutOptions.CenterAndExpand
					},
					(View)new Label
					{
						HorizontalTextAlignment = TextAlignment.Center,
						Text = AppResources.wait
					}
				},
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			// From top to bottom: the show-removed row, the list, the add button, the coordinate
			// captions, the X/Y values and the GPS status.
			conteudo = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = 
				{
					(View)grid2,
					(View)lsParcelas,
					(View)btnNovaParcela,
					(View)new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						Children = 
						{
							(View)new StackLayout
							{
								Orientation = StackOrientation.Horizontal,
								HorizontalOptions = LayoutOptions.StartAndExpand,
								Children = 
								{
									(View)new Label
									{
										Text = AppResources.coord + " X:                      ",
										HorizontalTextAlignment = TextAlignment.Start
									}
								}
							},
							(View)new StackLayout
							{
								Orientation = StackOrientation.Horizontal,
								HorizontalOptions = LayoutOptions.CenterAndExpand,
								Children = 
								{
									(View)new Label
									{
										Text = AppResources.coord + " Y:",
										HorizontalTextAlignment = TextAlignment.Center
									}
								}
							}
						}
					},
					(View)new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						Children = 
						{
							(View)new StackLayout
							{
								Orientation = StackOrientation.Horizontal,
								HorizontalOptions = LayoutOptions.StartAndExpand,
								Children = 
								{
									(View)lbCordX,
									(View)new Label
									{
										Text = "      ",
										HorizontalTextAlignment = TextAlignment.Start
									}
								}
							},
							(View)new StackLayout
							{
								Orientation = StackOrientation.Horizontal,
								HorizontalOptions = LayoutOptions.CenterAndExpand,
								Children = 
								{
									(View)lbCordY
								}
							}
						}
					},
					(View)new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						Children = 
						{
							(View)lbStatusGeo
						}
					}
				}
			};
			StackLayout content = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			AbsoluteLayout.SetLayoutFlags((BindableObject)btnNovaParcela, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutBounds((BindableObject)btnNovaParcela, new Rectangle(0.94, 0.94, 80.0, 80.0));
			content.Children.Add((View)conteudo);
			ScrollView content2 = new ScrollView
			{
				Content = content
			};
			content2.IsClippedToBounds = true;
			// The page content is content (wrapping conteudo). lbTitulo is hidden because
			// OnAppearing sets the page Title.
			setConteudo("", content, null);
			lbTitulo.IsVisible = false;
			// The objective, and with it the coordinate format, is read only here. A null
			// measurement at construction leaves objetivoMedicao null, so decimal format is used
			// for this page's lifetime.
			if (App.Respondendo.MEDICAO != null)
			{
				if (parcelaPageBO.isEmptyOrNull())
				{
					parcelaPageBO = new ParcelaPageBO();
				}
				objetivoMedicao = parcelaPageBO.getSppObjetivoMedicao(App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO);
			}
		}

		/// <summary>
		/// Uses the measurement's parcel with the lowest NRO_PARCELA as the source for
		/// NovaMedicaoParcela and opens EdicaoParcela with the new parcel. NRO_PARCELA is ordered
		/// as text, so "10" comes before "2".
		/// </summary>
		private void BtnNovaMedicao_Clicked(object sender, EventArgs e)
		{
			SPP_MEDICOES medicao = App.Respondendo.MEDICAO;
			EdicaoParcela page = new EdicaoParcela(App.Database.Get<SPP_MEDICOES_PARCELAS>().Where((SPP_MEDICOES_PARCELAS a) => a.CD_MEDICAO_PLANTIO == medicao.CD_MEDICAO_PLANTIO).OrderBy((SPP_MEDICOES_PARCELAS a) => a.NRO_PARCELA)
				.FirstOrDefault()
				.NovaMedicaoParcela());
			base.Navigation.PushAsync(page, animated: true);
		}

		/// <summary>
		/// Makes the row current, blocks unfinished removed parcels, and parses the coordinates
		/// back from the labels. It offers to save them to the parcel and its SPP_RESULTADOS2 rows,
		/// then continues to iniciaColeta. Any exception only clears the selection.
		/// </summary>
		private async void LsParcelas_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Setting SelectedItem to null below raises this event again with null, and this check
			// turns that call into a no-op.
			if (e.SelectedItem != null)
			{
				SPP_MEDICOES_PARCELAS sPP_MEDICOES_PARCELAS = (SPP_MEDICOES_PARCELAS)e.SelectedItem;
				if (sPP_MEDICOES_PARCELAS == null)
				{
					await DisplayAlert(AppResources.faltaDados, AppResources.naoFoiSelecionadaNenhumaParcela, AppResources.ok);
				}
				else
				{
					try
					{
						// Assigned before the removal check, so a parcel that is refused still
						// becomes the current one.
						App.Respondendo.PARCELA = sPP_MEDICOES_PARCELAS;
						// A removed parcel can still be opened once it is finished
						// (FLAG_FINALIZADO "S").
						if (sPP_MEDICOES_PARCELAS.FLAG_ACAO_PARCELA == FLAG_ACAO_PARCELA_VALUES.remove && sPP_MEDICOES_PARCELAS.FLAG_FINALIZADO == "N")
						{
							await DisplayAlert(AppResources.alert, AppResources.invalidOnOpenRemovedCollection, AppResources.ok);
							lsParcelas.SelectedItem = null;
						}
						else
						{
							// In minutes mode the sexagesimal label text, with "5" appended, is
							// converted back to decimal degrees.
							if (objetivoMedicao != null && objetivoMedicao.FLAG_TIPO_COORDENADA == FLAG_TIPO_COORDENADA_VALUES.minutos)
							{
								double num = SexagesimalAngle.ConvertDegreeAngleToDouble(lbCordX.Text + "5");
								coordX = Convert.ToString(Convert.ToDouble(num, usCulture));
								double num2 = SexagesimalAngle.ConvertDegreeAngleToDouble(lbCordY.Text + "5");
								coordY = Convert.ToString(Convert.ToDouble(num2, usCulture));
							}
							else
							{
								// Parsed and printed with usCulture, so "-40.3000476" round-trips
								// unchanged. A null label gives "0" and the GPS prompt; empty or
								// unparseable text throws into the catch.
								coordX = Convert.ToString(Convert.ToDouble(lbCordX.Text, usCulture), usCulture);
								coordY = Convert.ToString(Convert.ToDouble(lbCordY.Text, usCulture), usCulture);
							}
							// A "0" on either axis means no fix; only two nonzero values are
							// offered for saving.
							if (coordX != "0" && coordY != "0")
							{
								bool atualizar;
								if (objetivoMedicao != null && objetivoMedicao.FLAG_TIPO_COORDENADA == FLAG_TIPO_COORDENADA_VALUES.minutos)
								{
									// The prompt re-formats the decimal values with
									// SexagesimalAngle, "WE" for X and "NS" for Y.
									atualizar = await DisplayAlert(AppResources.alert, AppResources.updateCoordinates + " X: " + SexagesimalAngle.FromDouble(Convert.ToDecimal(coordX)).ToString("WE") + " - Y: " + SexagesimalAngle.FromDouble(Convert.ToDecimal(coordY)).ToString("NS") + " ?", AppResources.yes, AppResources.no);
								}
								else
								{
									atualizar = await DisplayAlert(AppResources.alert, AppResources.updateCoordinates + " X: '" + coordX + "' Y: '" + coordY + "' ?", AppResources.yes, AppResources.no);
								}
								// Either answer proceeds to iniciaColeta; only yes stores the
								// coordinates.
								if (atualizar)
								{
									App.Respondendo.PARCELA.COORD_X = coordX;
									App.Respondendo.PARCELA.COORD_Y = coordY;
									App.Database.UpdateTable(App.Respondendo.PARCELA);
									// Matches results by CD_MEDICAO_PLANTIO, CD_MEDICAO and
									// CD_MEDICAO_PARCELA, keeping CORD_X/CORD_Y equal to the text
									// just stored on the parcel.
									string query = "update SPP_RESULTADOS2 set CORD_X = '" + coordX + "' , CORD_Y= '" + coordY + "' where CD_MEDICAO_PLANTIO = " + App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO + " and CD_MEDICAO        = " + App.Respondendo.MEDICAO.CD_MEDICAO + " and CD_MEDICAO_PARCELA =" + App.Respondendo.PARCELA.CD_MEDICAO_PARCELA;
									App.Database.ExecuteEscalar<SPP_RESULTADOS2>(query);
									iniciaColeta();
								}
								else
								{
									iniciaColeta();
								}
							}
							else
							{
								// With no fix the user may collect anyway. Declining clears the
								// selection so the row can be tapped again.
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
					}
					catch
					{
						lsParcelas.SelectedItem = null;
					}
				}
			}
		}

		/// <summary>
		/// Opens VariaveisPage for the current measurement when validaIntensidade passes; otherwise
		/// it shows messageErrorFator. Because it is async void, callers do not wait for it.
		/// </summary>
		private async void iniciaColeta()
		{
			if (validaIntensidade())
			{
				VariaveisPage variaveisPage = new VariaveisPage(false)
				{
					BindingContext = App.Respondendo.MEDICAO
				};
				await base.Navigation.PushAsync(variaveisPage);
			}
			else
			{
				await App.Navegador.DisplayAlert(AppResources.alert, AppResources.messageErrorFator, AppResources.ok);
			}
		}

		/// <summary>
		/// Passes when the objective has no intensity-height item, or when that item's VLR_FATOR is
		/// nonzero: a factor of 0 fails, 2 passes.
		/// </summary>
		private bool validaIntensidade()
		{
			SPP_ITENS_MED_INTENSIDADE sPP_ITENS_MED_INTENSIDADE = parcelaPageBO.getSppItensMedIntensidadeAltura(App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO);
			return (!sPP_ITENS_MED_INTENSIDADE.isEmptyOrNull()) ? (sPP_ITENS_MED_INTENSIDADE.VLR_FATOR != decimal.Zero) : true;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
		}

		/// <summary>
		/// Checks location permission and requests it if needed, then starts listening if it is not
		/// already on. With permission, it waits for a first fix and writes it to the labels.
		/// OnAppearing calls it without awaiting.
		/// </summary>
		public async void getlocation()
		{
			var status = PermissionStatus.Unknown;
			status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
			if (status != PermissionStatus.Granted)
			{
				// One request per call; after a refusal the status is not Granted and the labels
				// are set to empty text.
				status = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();
			}
			IGeolocator locator = CrossGeolocator.Current;
			if (locator.IsGeolocationEnabled)
			{
				// Asks for 50 m accuracy, with updates at least 1000 ms and 10 m apart and no
				// heading.
				locator.DesiredAccuracy = 50.0;
				// CrossGeolocator.Current is shared across the app, so listening is started only
				// when it is not already running.
				if (!locator.IsListening)
				{
					await locator.StartListeningAsync(TimeSpan.FromMilliseconds(1000.0), 10.0, includeHeading: false);
				}
				if (!locator.IsGeolocationAvailable)
				{
					lbStatusGeo.Text = AppResources.gpsOff;
				}
				else
				{
					string text = string.Empty;
					string text2 = string.Empty;
					string text3 = string.Empty;
					if (status == PermissionStatus.Granted)
					{
						// Without a fix within 10 s the labels stay empty.
						try
						{
							position = (await locator.GetPositionAsync(TimeSpan.FromMilliseconds(10000.0)));
							// Live updates are wired only after a first fix has been obtained with
							// permission granted, and unwired when the page disappears.
							locator.PositionChanged += Locator_PositionChanged;
							// X comes from the longitude and Y from the latitude. Any ',' from the
							// current culture is replaced by '.', e.g. "-20,3044106" becomes
							// "-20.3044106", which is the form LsParcelas_ItemSelected parses with
							// usCulture.
							text = position.Longitude.ToString().Replace(",", ".");
							text2 = position.Latitude.ToString().Replace(",", ".");
							// In minutes mode the decimal text is replaced by SexagesimalAngle
							// output.
							if (objetivoMedicao != null && objetivoMedicao.FLAG_TIPO_COORDENADA == FLAG_TIPO_COORDENADA_VALUES.minutos)
							{
								text = SexagesimalAngle.FromDouble(Convert.ToDecimal(position.Longitude)).ToString("WE");
								text2 = SexagesimalAngle.FromDouble(Convert.ToDecimal(position.Latitude)).ToString("NS");
							}
							// The status line shows the fix time in local time.
							text3 = position.Timestamp.ToLocalTime().ToString();
						}
						catch (TaskCanceledException)
						{
						}
					}
					// These assignments also run when permission was refused, leaving the labels
					// empty.
					lbCordX.Text = text;
					lbCordY.Text = text2;
					lbStatusGeo.Text = text3;
				}
			}
			else
			{
				lbStatusGeo.Text = AppResources.gpsOff;
			}
		}

		/// <summary>
		/// Updates the labels on each listener event, using the same format choice and separator
		/// handling as getlocation.
		/// </summary>
		private void Locator_PositionChanged(object sender, PositionEventArgs e)
		{
			Plugin.Geolocator.Abstractions.Position position = e.Position;
			if (objetivoMedicao != null && objetivoMedicao.FLAG_TIPO_COORDENADA == FLAG_TIPO_COORDENADA_VALUES.minutos)
			{
				lbCordX.Text = SexagesimalAngle.FromDouble(Convert.ToDecimal(position.Longitude)).ToString("WE");
				lbCordY.Text = SexagesimalAngle.FromDouble(Convert.ToDecimal(position.Latitude)).ToString("NS");
			}
			else
			{
				lbCordX.Text = position.Longitude.ToString().Replace(",", ".");
				lbCordY.Text = position.Latitude.ToString().Replace(",", ".");
			}
			lbStatusGeo.Text = position.Timestamp.ToLocalTime().ToString();
		}

		/// <summary>
		/// Each appearance calls getlocation, which can add a subscription; -= removes one
		/// subscription per disappearance.
		/// </summary>
		protected override void OnDisappearing()
		{
			CrossGeolocator.Current.PositionChanged -= Locator_PositionChanged;
		}

		/// <summary>
		/// Recreates parcelaPageBO and, when BindingContext is exactly an SPP_MEDICOES (subclasses
		/// fail the type comparison), sets the title and loads the list. It then sets the add
		/// button's visibility from the user's flag and refreshes the location. This runs on each
		/// appearance.
		/// </summary>
		protected async override void OnAppearing()
		{
			parcelaPageBO = new ParcelaPageBO();
			if (typeof(SPP_MEDICOES) == base.BindingContext.GetType())
			{
				// Only the cast runs on a worker thread; execution resumes afterwards to set Title
				// and lbTitulo.
				SPP_MEDICOES medicoes = await Task.Run(() => (SPP_MEDICOES)base.BindingContext);
				base.Title = medicoes.LINHATALHAO;
				lbTitulo.Text = medicoes.LINHATALHAO;
				ExibeListaParcelas(medicoes);
			}
			int cdUsuario = Convert.ToInt32(App.preferencias.obtemPreferencia("CDUSUARIO", ""));
			SEG_USUARIO sEG_USUARIO = (from a in App.Database.Get<SEG_USUARIO>()
			where a.CD_USUARIO == cdUsuario
			select a).FirstOrDefault();
			// The add button is shown only for users with FLAG_ADD_REMOVE_PARCELA sim; a missing
			// user row hides it.
			if (!sEG_USUARIO.isEmptyOrNull())
			{
				btnNovaParcela.IsVisible = (sEG_USUARIO.FLAG_ADD_REMOVE_PARCELA == FLAG_ADD_REMOVE_PARCELA_VALUES.sim);
			}
			else
			{
				btnNovaParcela.IsVisible = false;
			}
			getlocation();
		}

		/// <summary>
		/// Reloads listaParcelas for the measurement's CD_MEDICAO_PLANTIO, ordered by
		/// NRO_PARCELA_INT, including removed parcels only while cbExibeRemovidos is checked. It
		/// then rebuilds LISTA_PARCELA and lista_parcelas_finalizadas. Static and async void, so
		/// callers continue without waiting.
		/// </summary>
		public static async void ExibeListaParcelas(SPP_MEDICOES medicoes)
		{
			// Requires a page to have been constructed, since that is where cbExibeRemovidos is
			// created.
			if (cbExibeRemovidos.Checked)
			{
				listaParcelas = await Task.Run(delegate
				{
					listaParcelas = new ObservableCollection<SPP_MEDICOES_PARCELAS>((from a in App.Database.Get<SPP_MEDICOES_PARCELAS>()
					where a.CD_MEDICAO_PLANTIO == medicoes.CD_MEDICAO_PLANTIO
					orderby a.NRO_PARCELA_INT
					select a).ToList());
					return listaParcelas;
				});
			}
			else
			{
				// Leaves out parcels whose FLAG_ACAO_PARCELA is remove.
				listaParcelas = await Task.Run(delegate
				{
					listaParcelas = new ObservableCollection<SPP_MEDICOES_PARCELAS>((from a in App.Database.Get<SPP_MEDICOES_PARCELAS>()
					where a.CD_MEDICAO_PLANTIO == medicoes.CD_MEDICAO_PLANTIO && a.FLAG_ACAO_PARCELA != FLAG_ACAO_PARCELA_VALUES.remove
					orderby a.NRO_PARCELA_INT
					select a).ToList());
					return listaParcelas;
				});
			}
			// For example, CD_PARCELA 12 and 34 produce "0,12,34", and no parcels produce "0".
			string lista = await Task.Run(delegate
			{
				LISTA_PARCELA = "0";
				foreach (SPP_MEDICOES_PARCELAS item in listaParcelas)
				{
					LISTA_PARCELA = LISTA_PARCELA + "," + item.CD_PARCELA;
				}
				return LISTA_PARCELA;
			});
			// The list shows its refresh indicator until EndRefresh, after the finished list has
			// been computed.
			lsParcelas.BeginRefresh();
			lsParcelas.ItemsSource = listaParcelas;
			LISTA_PARCELA = lista;
			// For example, 12 finished and 34 not finished give ["12"], the values highlighted by
			// the toolbar request.
			lista_parcelas_finalizadas = await Task.Run(delegate
			{
				IEnumerable<SPP_MEDICOES_PARCELAS> source = from a in listaParcelas
				where a.FLAG_FINALIZADO == "S"
				select a;
				List<string> list = new List<string>();
				foreach (SPP_MEDICOES_PARCELAS item in source)
				{
					list.Add(item.CD_PARCELA.ToString());
				}
				return list;
			});
			lsParcelas.EndRefresh();
		}

		/// <summary>
		/// Keeps the rows of listaParcelas whose NRO_PARCELA contains eBusca.Text, ignoring case;
		/// empty text keeps every row. The result is a separate List, so listaParcelas is
		/// untouched. For example, "2" matches "2", "12" and "20".
		/// </summary>
		private void EBusca_TextChanged(object sender, TextChangedEventArgs e)
		{
			lsParcelas.BeginRefresh();
			List<SPP_MEDICOES_PARCELAS> source = (from a in listaParcelas
			where a.NRO_PARCELA.ToLower().Contains(eBusca.Text.ToLower())
			select a).ToList();
			lsParcelas.ItemsSource = source;
			lsParcelas.EndRefresh();
		}

		/// <summary>
		/// One list row. It binds ICONE and the LINHA* properties of its SPP_MEDICOES_PARCELAS and
		/// offers context actions: open the map, edit, remove (flagged users only) and reactivate.
		/// The actions get the row item through a CommandParameter bound to it.
		/// </summary>
		public class ItemParcelaCell : ViewCell
		{
			private StackLayout layout;

			/// <summary>
			/// Sets isRemoverParcela before opening EdicaoParcela, so that page gets the parcel
			/// already flagged.
			/// </summary>
			private void removerParcela(SPP_MEDICOES_PARCELAS medicaoParcela)
			{
				medicaoParcela.isRemoverParcela = true;
				EdicaoParcela page = new EdicaoParcela(medicaoParcela);
				App.Navegador.PushAsync(page, animated: true);
			}

			public ItemParcelaCell()
			{
				MenuItem menuAbrirMapa = new MenuItem
				{
					Text = AppResources.openNorbebex
				};
				MenuItem menuEditar = new MenuItem
				{
					Text = AppResources.editPlot
				};
				MenuItem menuRemover = new MenuItem
				{
					Text = AppResources.remove
				};
				MenuItem menuAtivar = new MenuItem
				{
					Text = AppResources.active
				};
				menuAbrirMapa.IsDestructive = true;
				menuAbrirMapa.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
				// Single-parcel request: the primary layer is filtered to this CD_PARCELA, and
				// render_values holds its code only when finished, otherwise "0". Finished parcel
				// 12 gives ["12"], an unfinished one ["0"].
				menuAbrirMapa.Clicked += delegate (object sender, EventArgs e)
				{
					SPP_MEDICOES_PARCELAS sPP_MEDICOES_PARCELAS = (SPP_MEDICOES_PARCELAS)((MenuItem)sender).CommandParameter;
					List<string> listaParcela = new List<string>();
					string parcelaFinalizada = (sPP_MEDICOES_PARCELAS.FLAG_FINALIZADO == "S") ? sPP_MEDICOES_PARCELAS.CD_PARCELA.ToString() : "0";
					listaParcela.Add(parcelaFinalizada);
					iDevice device = DependencyService.Get<iDevice>();
					norbebexJSON norbebexJSON = new norbebexJSON();
					norbebexJSON.application_id = "NORBEBEX_ANALYTICS";
					norbebexJSON.user_id = App.usuarioLogado.cdUsuario;
					norbebexJSON.environment = "PRD";
					if (App.Respondendo.MEDICAO.CD_UNIDADE_OPERACIONAL != 0)
					{
						norbebexJSON.application_key = App.Respondendo.MEDICAO.CD_UNIDADE_OPERACIONAL.ToString();
					}
					List<renderValuesJson> list = new List<renderValuesJson>
					{
						new renderValuesJson
						{
							values = listaParcela,
							color = "#3539d0"
						}
					};
					norbebexJSON.display = new norbebexDisplayJSON
					{
						title = AppResources.selecioneAParcela
					};
					norbebexJSON.action = "SELECT";
					norbebexJSON.tools = new string[2]
					{
						"GEOCODE",
						"GOTO"
					};
					norbebexJSON.primary_layer = new norbebexLayerJSON
					{
						visible = "S",
						where_clause = "CD_PARCELA = " + sPP_MEDICOES_PARCELAS.CD_PARCELA,
						symbology = new simbologyJson
						{
							symbology_option = "UNIQUE_VALUE",
							renderer = new rendererJson
							{
								field = "CD_PARCELA",
								color = "#c0392b",
								render_values = list
							}
						}
					};
					norbebexJSON.additional_layer = new norbebexLayerJSON
					{
						visible = "S",
						where_clause = "CD_USO_SOLO = " + App.Respondendo.MEDICAO.CD_USO_SOLO
					};
					norbebexJSON.select_option = new norbebexOptionJSON
					{
						label = AppResources.parcelaN + " {NRO_PARCELA}",
						return_field = "CD_PARCELA",
						max_records = 1,
						spatial_validation_tolerance = 10,
						spatial_validation = "N"
					};
					string sJson = JsonConvert.SerializeObject(norbebexJSON, Formatting.Indented);
					device.OpenAppNorbebex(sJson);
				};
				base.ContextActions.Add(menuAbrirMapa);
				menuEditar.IsDestructive = true;
				menuEditar.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
				menuEditar.Clicked += delegate (object sender, EventArgs e)
				{
					SPP_MEDICOES_PARCELAS sPP_MEDICOES_PARCELAS = (SPP_MEDICOES_PARCELAS)((MenuItem)sender).CommandParameter;
					// Editing is allowed for non-re-measurement parcels (FLAG_REMEDICAO "N") or
					// when a coordinate is still "0"; otherwise messageErrorRemesuarement is
					// shown.
					if (sPP_MEDICOES_PARCELAS.FLAG_REMEDICAO == "N" || sPP_MEDICOES_PARCELAS.COORD_X == "0" || sPP_MEDICOES_PARCELAS.COORD_Y == "0")
					{
						EdicaoParcela page = new EdicaoParcela(sPP_MEDICOES_PARCELAS);
						App.Navegador.PushAsync(page, animated: true);
					}
					else
					{
						App.Navegador.DisplayAlert(AppResources.alert, AppResources.messageErrorRemesuarement, AppResources.ok);
					}
				};
				base.ContextActions.Add(menuEditar);
				int cdUsuario = Convert.ToInt32(App.preferencias.obtemPreferencia("CDUSUARIO", ""));
				SEG_USUARIO sEG_USUARIO = (from a in App.Database.Get<SEG_USUARIO>()
				where a.CD_USUARIO == cdUsuario
				select a).FirstOrDefault();
				// The remove action exists only for users with FLAG_ADD_REMOVE_PARCELA sim; this
				// is checked each time a cell is constructed.
				if (!sEG_USUARIO.isEmptyOrNull() && sEG_USUARIO.FLAG_ADD_REMOVE_PARCELA == FLAG_ADD_REMOVE_PARCELA_VALUES.sim)
				{
					menuRemover.IsDestructive = true;
					menuRemover.SetBinding(MenuItem.CommandParameterProperty, new Binding(". "));
					menuRemover.Clicked += async delegate (object sender, EventArgs e)
					{
						SPP_MEDICOES_PARCELAS sPP_MEDICOES_PARCELAS = (SPP_MEDICOES_PARCELAS)((MenuItem)sender).CommandParameter;
						// Re-measurement parcels (FLAG_REMEDICAO "S") cannot be removed.
						if (sPP_MEDICOES_PARCELAS.FLAG_REMEDICAO != "S")
						{
							removerParcela(sPP_MEDICOES_PARCELAS);
						}
						else
						{
							await App.Navegador.DisplayAlert(AppResources.alert, AppResources.invalidDeleteParcelType, AppResources.ok);
						}
					};
					base.ContextActions.Add(menuRemover);
				}
				menuAtivar.IsDestructive = true;
				menuAtivar.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
				menuAtivar.Clicked += async delegate (object sender, EventArgs e)
				{
					SPP_MEDICOES_PARCELAS medicaoParcela = (SPP_MEDICOES_PARCELAS)((MenuItem)sender).CommandParameter;
					// Only a finished parcel with no enviado result marked FLAG_ENVIADO "S" can be
					// reactivated; otherwise amostraNaoFinalizada is shown.
					if (medicaoParcela.FLAG_FINALIZADO == "S" && medicaoParcela.enviado.Count((SPP_RESULTADOS2 a) => a.FLAG_ENVIADO == "S") == 0)
					{
						medicaoParcela.FLAG_FINALIZADO = "N";
						try
						{
							App.Database.UpdateTable(medicaoParcela);
							// The -= decrements the in-memory count and writes the new value, e.g.
							// 5 becomes 4, to every SPP_MEDICOES row of the plantio.
							string query = "update SPP_MEDICOES set NUM_PARCELAS_REAL= " + (App.Respondendo.MEDICAO.NUM_PARCELAS_REAL -= 1) + " where SPP_MEDICOES.CD_MEDICAO_PLANTIO= " + App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO;
							App.Database.ExecuteEscalar<SPP_MEDICOES>(query);
						}
						catch (Exception ex)
						{
							// The error is only shown; the parcel is still made current and
							// VariaveisPage still opens.
							await App.Navegador.DisplayAlert(AppResources.alert, ex.Message, AppResources.ok);
						}
						App.Respondendo.PARCELA = medicaoParcela;
						App.Respondendo.PARCELA.COORD_X = medicaoParcela.COORD_X;
						App.Respondendo.PARCELA.COORD_Y = medicaoParcela.COORD_Y;
						VariaveisPage variaveisPage = new VariaveisPage(false)
						{
							BindingContext = App.Respondendo.MEDICAO
						};
						await App.Navegador.Navigation.PushAsync(variaveisPage, animated: true);
					}
					else
					{
						await App.Navegador.DisplayAlert(AppResources.alert, AppResources.amostraNaoFinalizada, AppResources.ok);
					}
				};
				base.ContextActions.Add(menuAtivar);
				Image image = new Image
				{
					WidthRequest = 32.0,
					HeightRequest = 32.0,
					BackgroundColor = Color.Transparent,
					HorizontalOptions = LayoutOptions.StartAndExpand
				};
				image.SetBinding(Image.SourceProperty, "ICONE");
				Label label = new Label
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					TextColor = Color.Black,
					FontAttributes = FontAttributes.Bold,
					FontSize = 16.0,
					VerticalOptions = LayoutOptions.CenterAndExpand
				};
				label.SetBinding(Label.TextProperty, "LINHA1");
				Label label2 = new Label
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					TextColor = Color.Black,
					FontAttributes = FontAttributes.Bold,
					VerticalOptions = LayoutOptions.CenterAndExpand
				};
				label2.SetBinding(Label.TextProperty, "LINHA1_1");
				Label label3 = new Label
				{
					HorizontalOptions = LayoutOptions.StartAndExpand,
					TextColor = Color.Gray
				};
				label3.SetBinding(Label.TextProperty, "LINHA2");
				Label label4 = new Label
				{
					HorizontalOptions = LayoutOptions.StartAndExpand,
					TextColor = Color.Gray
				};
				label4.SetBinding(Label.TextProperty, "LINHA2_2");
				Label label5 = new Label
				{
					HorizontalOptions = LayoutOptions.StartAndExpand,
					TextColor = Color.Gray
				};
				label5.SetBinding(Label.TextProperty, "LINHA3");
				Label label6 = new Label
				{
					HorizontalOptions = LayoutOptions.StartAndExpand,
					TextColor = Color.Gray
				};
				label6.SetBinding(Label.TextProperty, "LINHA3_3");
				Label label7 = new Label
				{
					HorizontalOptions = LayoutOptions.StartAndExpand,
					TextColor = Color.Gray
				};
				label7.SetBinding(Label.TextProperty, "LINHA4");
				Label label8 = new Label
				{
					HorizontalOptions = LayoutOptions.StartAndExpand,
					TextColor = Color.Gray
				};
				label8.SetBinding(Label.TextProperty, "LINHA4_4");
				Grid grid = new Grid
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				grid.RowDefinitions.Add(new RowDefinition
				{
					Height = new GridLength(0.0, GridUnitType.Star)
				});
				grid.ColumnDefinitions.Add(new ColumnDefinition
				{
					Width = new GridLength(0.0, GridUnitType.Star)
				});
				// Children.Add takes the column and then the row: the image at column 0 row 1,
				// LINHA labels in column 1, the paired _n labels in column 2, rows 0 to 3. Missing
				// rows and columns are added by the grid.
				grid.Children.Add(image, 0, 1);
				grid.Children.Add(label, 1, 0);
				grid.Children.Add(label2, 2, 0);
				grid.Children.Add(label3, 1, 1);
				grid.Children.Add(label4, 2, 1);
				grid.Children.Add(label5, 1, 2);
				grid.Children.Add(label6, 2, 2);
				grid.Children.Add(label7, 1, 3);
				grid.Children.Add(label8, 2, 3);
				layout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Children = 
					{
						(View)grid
					}
				};
				base.View = layout;
			}

			/// <summary>
			/// Sets View's context first, then stripes by the item's index in the full static
			/// listaParcelas: even rows white, odd rows light green. Filtered rows keep their
			/// full-list positions, so rows 0 and 9 show white then green. An item that is not
			/// found gives -1, and -1 % 2 is -1, which is green.
			/// </summary>
			protected async override void OnBindingContextChanged()
			{
				base.View.BindingContext = base.BindingContext;
				base.OnBindingContextChanged();
				if (listaParcelas.Count > 0)
				{
					SPP_MEDICOES_PARCELAS parcela = (SPP_MEDICOES_PARCELAS)base.BindingContext;
					int index = listaParcelas.IndexOf(parcela);
					layout.BackgroundColor = ((index % 2 == 0) ? Color.FromHex("ffffff") : Color.FromHex("e6ffe6"));
				}
			}
		}
	}
}
