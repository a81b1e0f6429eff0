/*
 * Builds and runs a settings screen for the device name, company code, hub URL and timeout,
 * prefilled from `Config` rows in `App.Database`, from the `App.configApp*` fields or from
 * `Constantes`. Saving first checks for unsent results, since the database is recreated. It then
 * validates the URL and writes each value both as a `Config` row and as a local preference. Next
 * it rebinds the hub service's event handlers to this page and starts device registration. The
 * outcome arrives later through the subscribed handlers, which store the registration data in
 * preferences, save the user list to a file, or show errors.
 */
using ZalnoTec.Class;
using ZalnoTec.Dependencias;
using ZalnoTec.Model;
using ZalnoTec.Resx;
using ZalnoTec.WS;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace ZalnoTec.Pages
{
	public class ConfiguracaoPage : PagePadrao
	{
		/// <summary>
		/// Hidden mode selector; index 0 is inventory and index 1 is quality, and that index
		/// decides `Constantes.MODOAPP` when saving.
		/// </summary>
		private BindableRadioGroup grupoRadio;
		private StackLayout conteudo;
		private iDialog dialogRef = DependencyService.Get<iDialog>();
		Entry etNomeDispositivo = new Entry();
		Entry etUrlHub = new Entry();
		Entry etTimeoutHub = new Entry();
		Entry etCodigoEmpresa = new Entry();
		DratevikButton btnSalvar = new DratevikButton();
		iPreferenciasLocais prefs = DependencyService.Get<iPreferenciasLocais>();

		public ConfiguracaoPage()
		{
			this.BackgroundColor = Xamarin.Forms.Color.White;

			grupoRadio = new BindableRadioGroup() { Orientation = StackOrientation.Vertical, HeightRequest = 100, HorizontalOptions = LayoutOptions.FillAndExpand };
			List<string> list = new List<string>();
			list.Add(AppResources.inventory);
			list.Add(AppResources.quality);
			grupoRadio.ItemsSource = list;
			grupoRadio.SelectedIndex = 0;
            grupoRadio.IsVisible = false;

			btnSalvar.Text = AppResources.validate;
			btnSalvar.Clicked += BtnSalvar_Clicked;
			btnSalvar.VerticalOptions = LayoutOptions.End;

			var device = DependencyService.Get<iDevice>().GetInfo();
            // A null `App.configAppUrlHUB` means the values have not been loaded in this run, so
            // they are read from the database. For each key the last matching row wins, with a
            // built-in default when none exists.
            if (App.configAppUrlHUB == null)
			{
				var codEmpresa = App.Database.Get<Config>().LastOrDefault(a => a.Nome == listaConfig.CodEmpresa.ToString());
                etCodigoEmpresa.Text = codEmpresa != null ? codEmpresa.Valor : "7";
                var deviceName = App.Database.Get<Config>().LastOrDefault(a => a.Nome == listaConfig.NomeDispositivo.ToString());
                etNomeDispositivo.Text = deviceName != null ? deviceName.Valor : device;
                var portaHub = App.Database.Get<Config>().LastOrDefault(a => a.Nome == listaConfig.PortaHUB.ToString());
                etTimeoutHub.Text = portaHub != null ? portaHub.Valor : Constantes.timeout.ToString();
                var urlHub = App.Database.Get<Config>().LastOrDefault(a => a.Nome == listaConfig.UrlHUB.ToString());
                etUrlHub.Text = urlHub != null ? urlHub.Valor : "http://produto.qas.example";
                // These may be stored as null when no row exists; the else branch below then
                // dereferences them on a later visit.
                App.configAppCodEmpresa = codEmpresa;
                App.configAppNomeDispositivo = deviceName;
                App.configAppUrlHUB = urlHub;

				// A non-empty `Constantes.COMPANY_CODE`, set by a previous save in this run,
				// overrides the company code and URL read from the database. The device name and
				// timeout still come from it.
				if (Constantes.COMPANY_CODE != "")
				{
					etCodigoEmpresa.Text = Constantes.COMPANY_CODE;
					etUrlHub.Text = Constantes.SERVER_URL_VALUE;
				}
			}
			else 
			{
                // On later visits the timeout field shows the in-memory `Constantes.timeout`
                // rather than a stored row.
                etCodigoEmpresa.Text = App.configAppCodEmpresa.Valor;
                etNomeDispositivo.Text = App.configAppNomeDispositivo.Valor;
                etTimeoutHub.Text = Constantes.timeout.ToString();
                etUrlHub.Text = App.configAppUrlHUB.Valor;
			}

			etCodigoEmpresa.Keyboard = Keyboard.Numeric;
			etTimeoutHub.Keyboard = Keyboard.Numeric;

			conteudo = new StackLayout()
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(10, 10),
				BackgroundColor = this.BackgroundColor,
				Children =
				{
					new Label{Text = AppResources.deviceName + ":", FontSize = 11, TextColor = Color.Gray},
					etNomeDispositivo,
					new Label{Text = AppResources.companyCode + ":", FontSize = 11, TextColor = Color.Gray},
					etCodigoEmpresa,
					new Label{Text = AppResources.urlHub + ":", FontSize = 11, TextColor = Color.Gray},
					etUrlHub,
					new Label{Text = AppResources.timeout + ":", FontSize = 11, TextColor = Color.Gray},
					etTimeoutHub,
    				grupoRadio,
    				btnSalvar
				}
			};

			new ScrollView() { Content = conteudo, IsClippedToBounds = true };
			// Only the `StackLayout` is handed to the base page as content.
			setConteudo(AppResources.configuration, conteudo, null);

			// `eBusca` belongs to `PagePadrao`; the search control has no use on this page.
			eBusca.IsVisible = false;
		}

		/// <summary>
		/// Returns false only when unsent results exist and the user declines; every true path has
		/// already recreated the database. Only the branch with no pending data sets and saves the
		/// mode here, and `BtnSalvar_Clicked` writes it again afterwards in any case.
		/// </summary>
		public async System.Threading.Tasks.Task<bool> verificaResultado()
		{
            //verifica se existem dados a serem enviados
            if (App.Database.Get<SPP_RESULTADOS2>().Where(a => a.ENVIADO != "S").Count() > 0)
			{
				if (await DisplayAlert(AppResources.alert, AppResources.dataExistConfig, AppResources.yes, AppResources.no))
				{
					App.Database.RecriarDB();
					return true;
				}
				else {
					return false;
				}
			}
			else
            {
			    App.Database.RecriarDB();
			
			    Constantes.MODOAPP = grupoRadio.SelectedIndex == 1 ? Constantes.MODO_QUALIDADE : Constantes.MODO_INVENTARIO;
			    prefs.salvaPreferencia("MODO", Constantes.MODOAPP);
			    return true;
			}
		}

		private async void BtnSalvar_Clicked(object sender, EventArgs e)
		{
			App.Load(true);

			// A declined wipe closes the modal without saving anything.
			if (!await verificaResultado())
			{
				App.Navegador.Navigation.PopModalAsync();
				return;
			}

			if (!etUrlHub.Text.Replace(" ", "").ToUpper().Contains("HTTP://") && !etUrlHub.Text.Replace(" ", "").ToUpper().Contains("HTTPS://"))
			{
				await DisplayAlert(Constantes.TIT_ERROR, AppResources.errorHttp, AppResources.ok);
				App.Load(false);
				return;
			}
			var preferenciasLocais = DependencyService.Get<iPreferenciasLocais>();
            // Each setting reuses its last existing row, so the save updates it, or starts a fresh
            // `Config` when there is none.
            var configAppCodEmpresa = App.Database.Get<Config>().LastOrDefault(a => a.Nome == listaConfig.CodEmpresa.ToString());
            if (configAppCodEmpresa == null)
			{
                configAppCodEmpresa = new Config();
			}
            var configAppDeviceName = App.Database.Get<Config>().LastOrDefault(a => a.Nome == listaConfig.NomeDispositivo.ToString());
            if (configAppDeviceName == null)
			{
                configAppDeviceName = new Config();
            }
			var configAppDeviceTimeout = App.Database.Get<Config>().LastOrDefault(a => a.Nome == listaConfig.PortaHUB.ToString());
            if (configAppDeviceTimeout == null)
            {
                configAppDeviceTimeout = new Config();
            }
            var configAppUrlHUB = App.Database.Get<Config>().LastOrDefault(a => a.Nome == listaConfig.UrlHUB.ToString());
            if (configAppUrlHUB == null)
            {
                configAppUrlHUB = new Config();
            }

            configAppCodEmpresa.Nome = listaConfig.CodEmpresa.ToString();
            configAppCodEmpresa.Valor = etCodigoEmpresa.Text;

			preferenciasLocais.salvaPreferencia("CD_EMPR", configAppCodEmpresa.Valor);

			App.Database.Save<Config>(configAppCodEmpresa);

            configAppDeviceName.Nome = listaConfig.NomeDispositivo.ToString();
            configAppDeviceName.Valor = etNomeDispositivo.Text;

			preferenciasLocais.salvaPreferencia("DEV_NAME", configAppDeviceName.Valor);
			
			App.Database.Save<Config>(configAppDeviceName);

            configAppDeviceTimeout.Nome = listaConfig.PortaHUB.ToString();
            configAppDeviceTimeout.Valor = etTimeoutHub.Text;

			// The timeout is stored under the `PortaHUB` key name, unlike the fixed preference
			// keys used for the other three settings.
			preferenciasLocais.salvaPreferencia(listaConfig.PortaHUB.ToString(), configAppDeviceTimeout.Valor);
			
			App.Database.Save<Config>(configAppDeviceTimeout);

            configAppUrlHUB.Nome = listaConfig.UrlHUB.ToString();
            configAppUrlHUB.Valor = etUrlHub.Text.Replace(" ", "");

			preferenciasLocais.salvaPreferencia("serverURL", configAppUrlHUB.Valor);

			App.Database.Save<Config>(configAppUrlHUB);

			// Takes the URL text as typed, while the stored `Valor` above has its spaces removed.
			Constantes.SERVER_URL_VALUE = etUrlHub.Text;
			Constantes.COMPANY_CODE = etCodigoEmpresa.Text;
			// An empty or non-numeric timeout keeps the current value; the settings have already
			// been saved.
			int timeoutHub;
			if (int.TryParse(etTimeoutHub.Text, out timeoutHub))
				Constantes.timeout = timeoutHub;
			var WSReference = DependencyService.Get<iWSHub>();

			// Called after the new URL is already in `Constantes.SERVER_URL_VALUE` and the
			// preferences.
			WSReference.atualizaUrl();

			// Handlers are cleared before subscribing, so repeated saves do not leave handlers
			// from earlier pages or clicks attached twice.
			WSReference.resetHandlers(WSHandler.onConfigurationError);
			WSReference.resetHandlers(WSHandler.onGetUserError);
			WSReference.resetHandlers(WSHandler.onRegistroCompleted);
			WSReference.resetHandlers(WSHandler.onConfigurationSucceded);
			WSReference.resetHandlers(WSHandler.onGetUserCompleted);
			WSReference.resetHandlers(WSHandler.onOSCompleted);
			WSReference.resetHandlers(WSHandler.onGerarBancoOsError);
			WSReference.resetHandlers(WSHandler.onPostResultadoError);
			WSReference.resetHandlers(WSHandler.onPostResultadoCompleted);

			string mode = grupoRadio.SelectedIndex == 1 ? Constantes.MODO_QUALIDADE : Constantes.MODO_INVENTARIO;
			preferenciasLocais.salvaPreferencia("MODO", mode);
			// The mode is read back from preferences so that `MODOAPP` matches exactly what was
			// stored.
			Constantes.MODOAPP = preferenciasLocais.obtemPreferencia("MODO", "");

			WSReference.onConfigurationError += registoErroConfiguracao;
			WSReference.onGetUserError += getUserErro;

			WSReference.resetHandlers(WSHandler.onRegistroCompleted);
			WSReference.onRegistroCompleted += registroHubSucedido;

			WSReference.resetHandlers(WSHandler.onConfigurationSucceded);
			WSReference.onConfigurationSucceded += registroSucesso;

			WSReference.resetHandlers(WSHandler.onGetUserCompleted);
			WSReference.onGetUserCompleted += WsReference_OnGetUserCompleted;

			// Registration runs asynchronously, and its outcome arrives through the handlers
			// subscribed above. An empty or non-integer company code shows an error instead;
			// the numeric keyboard does not rule that out.
			int codigoEmpresa;
			if (!int.TryParse(etCodigoEmpresa.Text, out codigoEmpresa))
			{
				await DisplayAlert(Constantes.TIT_ERROR, Constantes.MSG_ERROR, Constantes.OK);
				App.Load(false);
				return;
			}
			WSReference.configureDevice(etNomeDispositivo.Text, codigoEmpresa);

			// The in-memory config is replaced right after registration starts, so the next
			// constructor call takes the else branch with these values.
			App.configAppCodEmpresa = configAppCodEmpresa;
			App.configAppNomeDispositivo = configAppDeviceName;
			App.configAppUrlHUB = configAppUrlHUB;

			// The modal is popped only when the page sits directly under `App`; otherwise
			// navigation is left to the registration handlers.
			if (Parent.GetType() == typeof(App))
			{
				await App.Navegador.Navigation.PopModalAsync();
			}
		}
		private void registoErroConfiguracao(object sender, EventArgs e)
		{
			// Hub events may arrive off the UI thread, so the alert is marshalled to the main
			// thread. A `WebException` sender shows its message; any other sender is reported as
			// configuration not found.
			Device.BeginInvokeOnMainThread(() =>
				{
					var exception = sender as System.Net.WebException;

					if (exception != null)
					{
						App.Ready();
						DisplayAlert(Constantes.TIT_ERROR, Constantes.MSG_ERROR + "\n\n" + exception.Message, Constantes.OK);
						return;
					}
					else
					{
						App.Ready();
						DisplayAlert(Constantes.TIT_ERROR, AppResources.configNotFound
		                         , Constantes.OK);
		                return;
					}
				});
		}

		void WsReference_OnGetUserCompleted(object sender, EventArgs e)
		{

			// A hard cast, so the event args must be `ConfigArgs` or this throws
			// `InvalidCastException`. The user list is kept in memory only; the file copy is
			// written by `registroSucesso`.
			var args = (ConfigArgs)e;
			App.Usuarios = args.usuarios;

			App.Ready();
		}

		void getUserErro(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				App.Ready();
				DisplayAlert(Constantes.TIT_ERROR, AppResources.errorDownloadingUsers, AppResources.ok);
				return;
			});
		}

		/// <summary>
		/// After a successful registration this stores the hub's returned company code, device
		/// serial, device ID and ERP key. It also marks the app configured, shows a confirmation,
		/// clears the logged-in user, closes the master menu and replaces the navigation stack with
		/// `LoginPage`.
		/// </summary>
		private async void registroHubSucedido(object sender, EventArgs args)
		{
			var preferenciasLocais = DependencyService.Get<iPreferenciasLocais>();
			ConfigArgs response = (ConfigArgs)args;

			App.Ready();
			// The preference writes run on a background task, and the confirmation waits until
			// they finish.
			await System.Threading.Tasks.Task.Run(() =>
			{
				preferenciasLocais.salvaPreferencia("serverURL", Constantes.SERVER_URL_VALUE);
				preferenciasLocais.salvaPreferencia("DEV_NAME", this.etNomeDispositivo.Text);
				preferenciasLocais.salvaPreferencia("CD_EMPR", response.dados.cdEmpresa.ToString());
				preferenciasLocais.salvaPreferencia("DEV_SERIAL_IMEI", response.dados.deviceSerial);
				preferenciasLocais.salvaPreferencia("DEV_USER_ID", response.dados.deviceID);
				preferenciasLocais.salvaPreferencia("REGKEYERP", response.dados.regKeyERP);
				App.preferencias.salvaPreferencia("CONFIGURADO", "1");
			});
			await DisplayAlert(AppResources.validatedData, AppResources.dataSavedSuccess, AppResources.ok);
			// The first success writes "false" because the key is empty; any later success finds a
			// value and writes "true".
			if (string.IsNullOrEmpty(preferenciasLocais.obtemPreferencia("FIRST_LAUNCH", "")))
			{
				preferenciasLocais.salvaPreferencia("FIRST_LAUNCH", "false");
			}
			else
			{
				preferenciasLocais.salvaPreferencia("FIRST_LAUNCH", "true");
			}
			App.usuarioLogado = null;
			((MasterDetailPage)App.Navegador.Parent).IsPresented = false;
			App.Navegador.Navigation.PopToRootAsync();
			App.Navegador.Navigation.PushAsync(new LoginPage());
		}

		/// <summary>
		/// The user list is written to a file off the UI thread, and the success alert is then
		/// posted to the main thread.
		/// </summary>
		private async void registroSucesso(object sender, EventArgs args)
		{
			ConfigArgs response = (ConfigArgs)args;

			await System.Threading.Tasks.Task.Run(() =>
			{
				salvaUsuariosArquivo(response.usuarios);
			});

			Device.BeginInvokeOnMainThread(() =>
			   {
				   DisplayAlert(Constantes.TIT_SUCESSO, AppResources.succefulConfigured, AppResources.ok);
			   });
		}

		/// <summary>
		/// Asks for a new file-control instance on each call. Directories are created before the
		/// users are written and read back, and any exception in these steps shows a save error
		/// instead of propagating.
		/// </summary>
		public void salvaUsuariosArquivo(List<USUARIO> usuarios)
		{
			var controleArquivo = DependencyService.Get<iControleArquivo>(DependencyFetchTarget.NewInstance);
			try
			{
				controleArquivo.initDirectories();
				controleArquivo.salvaUsuariosEmArquivo(usuarios);
				controleArquivo.obtemUsuariosDeArquivo();
			}
			catch (Exception)
			{
				Device.BeginInvokeOnMainThread(() =>
				   {
					   DisplayAlert(Constantes.TIT_ERROR, AppResources.errorSaveUsers, Constantes.OK);
					   return;
				   });
			}
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// Once a registration has succeeded, the button reads as "save configuration" instead
			// of the constructor's "validate" text.
			if (!DratevikExtend.isEmptyOrNull(App.preferencias.obtemPreferencia("CONFIGURADO", "")))
			{
				btnSalvar.Text = AppResources.save + " " + AppResources.configuration;
			}

			// The first assignment's result is always overwritten by the next line, which restores
			// the stored mode (quality gives 1, anything else gives 0).
			grupoRadio.SelectedIndex = grupoRadio.SelectedIndex == 0 ? 1 : 0;
			grupoRadio.SelectedIndex = (prefs.obtemPreferencia("MODO", "") == Constantes.MODO_QUALIDADE ? 1 : 0);
		}

		protected override bool OnBackButtonPressed()
		{
			// When pushed inside another page's stack, the page removes itself and consumes the
			// back press. Under `App` it returns false so the default back handling runs.
			if (Parent.GetType() != typeof(App))
			{
				Navigation.RemovePage(this);
				return true;
			}
			else
			    return false;
		}
	}
}
