/*
 * Builds the side menu of a master-detail layout: a logo header, a grouped list of entries and two
 * version labels stacked below it. MenuListData produces a flat list of MenuItem entries, each
 * carrying a group, name, icon, sort order and an action. MenuListView and Reload sort and group
 * that list into MenuItemGrupo collections, which the GrupoItemMenuCell and ItemMenuCell templates
 * render. Selecting an entry pops the current page unless it is the ObjetivoPage instance, runs
 * the entry's action and clears the selection. The static menuBaixa holds the send-data entry so
 * atualizaMenuBaixa can rewrite its counter text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Acr.UserDialogs;
using ZalnoTec.BO;
using ZalnoTec.Class;
using ZalnoTec.Model;
using Xamarin.Forms;

#region

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using ZalnoTec.Dependencias;
using ZalnoTec.Resx;
using Xamarin.Forms.Maps;

#endregion

namespace ZalnoTec.Pages
{
    public class MenuPage : ContentPage
    {
        /// <summary>
        /// Reassigned every time a MenuListData is built, so it points at the entry of the most
        /// recently built list, which after Reload is the one on screen.
        /// </summary>
        public static MenuItem menuBaixa;

        /// <summary>
        /// Builds a fresh MenuListData, which also recounts the pending records into
        /// App.contadorResultado and replaces menuBaixa. It then regroups the entries the same way
        /// MenuListView does and swaps the items source.
        /// </summary>
        public void Reload()
        {
            var all = new MenuListData();
            var data = new ObservableCollection<MenuItemGrupo>();

            // Sorting by Ordem before taking distinct groups puts groups in the order of their
            // earliest entries: filter (0, 1), then configuration (first at 1, added after the
            // filter entry with the same Ordem), then the device group (5).
            foreach (var grupo in all.OrderBy(a => a.Ordem).Select(a => a.Grupo).Distinct().ToList())
            {
                var menuItemGrupo = new MenuItemGrupo(grupo);
                // OrderBy is stable, so ties keep insertion order: in configuration, the download
                // entry (3) stays ahead of the updates entry (3).
                foreach (var menu in all.Where(a => a.Grupo == grupo).OrderBy(a => a.Ordem).ToList())
                    menuItemGrupo.Add(menu);
                data.Add(menuItemGrupo);
            }
            Menu.ItemsSource = data;

        }

        /// <summary>
        /// Reads the counter already in App.contadorResultado without recounting. For example, 3
        /// gives sendData + "(3)", and 0 gives sendData alone.
        /// </summary>
        public void atualizaMenuBaixa()
        {
            string txtContador = App.contadorResultado > 0 ? "(" + App.contadorResultado.ToString() + ")" : "";
            // MenuItem raises no property-change events, so the items source is set again to
            // bind the cells anew and show the new text.
            menuBaixa.Nome = AppResources.sendData + txtContador;
            var itens = Menu.ItemsSource;
            Menu.ItemsSource = null;
            Menu.ItemsSource = itens;
        }

        public ListView Menu { get; set; }

        /// <summary>
        /// Children are stacked top to bottom as logo, menu list, a fixed "Version" label and the
        /// version string. The list fills and expands, so the labels sit at the bottom.
        /// </summary>
        public MenuPage()
        {

            Title = AppResources.menuPrincipal;
            BackgroundColor = Color.FromHex("#0e131e");
            Menu = new MenuListView();
            Menu.ItemSelected += Menu_ItemSelected;
            var menuPageHeader = new ContentView { Padding = new Thickness(10, 36, 0, 5) };
            menuPageHeader.Content = new Image
            {
                Source = "logo_branca.png",
                HeightRequest = 50,
                BackgroundColor = BackgroundColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var layout = new StackLayout
            { Spacing = 0, BackgroundColor = BackgroundColor, VerticalOptions = LayoutOptions.FillAndExpand };

            var lblVersionApp = new ContentView() { Padding = new Thickness(0, 0, 0, 2), VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.Center };
            lblVersionApp.Content = new Label()
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 14,
                TextColor = Color.White,
                Text = "Version",
            };

            var context = Android.App.Application.Context;
            // Reads the installed package's info from the Android package manager, so this page
            // can only be built on Android.
            PackageInfo info = context.PackageManager.GetPackageInfo(context.PackageName, PackageInfoFlags.Activities);
            // Formats as "VersionName - VersionCode", e.g. "1.4 - 14".
            var versionCode = string.Format("{0} - {1}", info.VersionName, info.VersionCode);
            var lblVersionAppCode = new ContentView() { Padding = new Thickness(0, 0, 0, 2), VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.Center };
            lblVersionAppCode.Content = new Label()
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 14,
                TextColor = Color.White,
                Text = versionCode,
            };

            layout.Children.Add(menuPageHeader);
            layout.Children.Add(Menu);
            layout.Children.Add(lblVersionApp);
            layout.Children.Add(lblVersionAppCode);

            Content = layout;
        }


        private void NavigateTo(MenuItem menu)
        {
        }

        /// <summary>
        /// Setting SelectedItem to null at the end raises ItemSelected again with a null item. The
        /// null check makes that second call do nothing, and clearing the selection lets the same
        /// entry be tapped again.
        /// </summary>
        private void Menu_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            MenuListView list = (MenuListView)sender;
            if (e.SelectedItem != null)
            {


                var item = (MenuItem)e.SelectedItem;

                // Called with true before the navigation work and with false after the action has
                // started.
                App.LoadPage(true);

                // PopAsync is not awaited, so this catch only sees exceptions thrown before the
                // call returns its task. Those are ignored and the selected action still runs.
                try{
                    if (App.Navegador.CurrentPage != ObjetivoPage.objetivoPageInstance)
                    {
                        App.Navegador.PopAsync();
                    }
                }
                catch (Exception)
                {
                }
                 
                // Entries without an action, such as the device-serial row, skip straight to the
                // cleanup.
                if (item.Tela != null)
                {
                    item.Tela();
                }
                           
                App.LoadPage(false);
                  

                list.SelectedItem = null;
            }
        }

        protected override async void OnAppearing()
        {
        }


        #region MENU LISTA


        /// <summary>
        /// One group of the menu. It is the list of entries itself, and Grupo is the header text
        /// the list view binds to.
        /// </summary>
        public class MenuItemGrupo : ObservableCollection<MenuItem>
        {
            public MenuItemGrupo(string grupo)
            {
                Grupo = grupo;
            }

            public string Grupo { get; set; }
        }

        /// <summary>
        /// Group header cell showing the bound Grupo in bold gray.
        /// </summary>
        public class GrupoItemMenuCell : ViewCell
        {
            public GrupoItemMenuCell()
            {
                var lblGrupo = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.Gray,
                    FontAttributes = FontAttributes.Bold
                };

                lblGrupo.SetBinding(Label.TextProperty, "Grupo");

                var sui = new StackLayout
                {
                    Padding = new Thickness(5, 10, 5, 10),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Children =
                    {
                        lblGrupo

                    }
                };
                View = sui;
            }

            /// <summary>
            /// Passes the cell's context to the layout before the base call so the label binding
            /// resolves against the current group.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                View.BindingContext = BindingContext;
                base.OnBindingContextChanged();
            }
        }

        /// <summary>
        /// Row cell showing the entry's icon followed by its Nome.
        /// </summary>
        public class ItemMenuCell : ViewCell
        {
            public ItemMenuCell()
            {
                var lbl = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.Gray
                };
                lbl.SetBinding(Label.TextProperty, "Nome");

                var img = new Image()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };

                img.SetBinding(Image.SourceProperty, "Icone");

                var sui = new StackLayout
                {
                    Padding = new Thickness(5, 10, 5, 10),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Children = { img, lbl }
                };
                View = sui;
            }

            /// <summary>
            /// Passes the cell's context to the layout so the Nome and Icone bindings follow cell
            /// reuse.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                View.BindingContext = BindingContext;
                base.OnBindingContextChanged();
            }
        }

        /// <summary>
        /// Builds its own grouped items source at construction, using the same grouping steps as
        /// Reload.
        /// </summary>
        public class MenuListView : ListView
        {
            public MenuListView()
            {
                var all = new MenuListData();

                var data = new ObservableCollection<MenuItemGrupo>();

                foreach (var grupo in all.OrderBy(a => a.Ordem).Select(a => a.Grupo).Distinct().ToList())
                {
					var menuItemGrupo = new MenuItemGrupo(grupo);
					foreach (var menu in all.Where(a => a.Grupo == grupo).OrderBy(a => a.Ordem).ToList())
					    menuItemGrupo.Add(menu);
					data.Add(menuItemGrupo);
                }

                ItemsSource = data;
                SeparatorColor = Color.FromHex("#0e131e");
                IsGroupingEnabled = true;
                HasUnevenRows = true;
                RowHeight = 60;
                // Both bindings read MenuItemGrupo.Grupo: one for the header text and one for the
                // short-name index.
                GroupDisplayBinding = new Binding("Grupo");
                GroupShortNameBinding = new Binding("Grupo");
                GroupHeaderTemplate = new DataTemplate(typeof(GrupoItemMenuCell));
                VerticalOptions = LayoutOptions.FillAndExpand;
                BackgroundColor = Color.FromHex("#0e131e");
                ItemTemplate = new DataTemplate(typeof(ItemMenuCell));
            }
        }

        /// <summary>
        /// Each construction builds the full entry set and has side effects: it sets
        /// App.contadorResultado and replaces the static menuBaixa.
        /// </summary>
        public class MenuListData : List<MenuItem>
        {
            public MenuListData()
            {
                Clear();

                Add(new MenuItem
                {
                    Ordem = 0,
                    Nome = AppResources.filterField,
                    Grupo = AppResources.filter,
                    Icone = "btncultura.png",
                    Tela = () => Navigate(typeof(TalhaoPage))
                });



                Add(new MenuItem
                {
                    Ordem = 1,
                    Nome = AppResources.filterOperation,
                    Grupo = AppResources.filter,
                    Icone = "btnatividade.png",
                    Tela = () => Navigate(typeof(OperacaoPage))
                });

                // Counts what getListParcelasEnvio returns. The count drives both the "(n)" suffix
                // and the icon choice below.
                App.contadorResultado = getEnviarDadosBO().getListParcelasEnvio().Count();
                string txtContador = App.contadorResultado > 0 ? "(" + App.contadorResultado.ToString() + ")" : "";
                var imgTemp = App.contadorResultado > 0 ? "btntemregistro.png" : "btnregistroop.png";


                // Kept in the static field before being added, so atualizaMenuBaixa can later
                // change this same object's Nome.
                menuBaixa = new MenuItem
                {
                    Ordem = 2,
                    Nome = AppResources.sendData + txtContador,
                    Grupo = AppResources.configuration,
                    Icone = imgTemp,
                    Tela = () => Navigate(typeof(EnviarDadosPage))
                };

                Add(menuBaixa);

                Add(new MenuItem
                {
                    Ordem = 3,
                    Nome = AppResources.downloadOperations,
                    Grupo = AppResources.configuration,
                    Icone = "btnrelatorio.png",
                    Tela = () => Navigate(typeof(BaixarOperacaoPage))
                });

                Add(new MenuItem
                {
                    Ordem = 1,
                    Nome = AppResources.configuration,
                    Grupo = AppResources.configuration,
                    Icone = "btnespecie.png",
                    Tela = () => Navigate(typeof(ConfiguracaoPage))
                });

                Add(new MenuItem
                {
                    Ordem = 3,
                    Nome = AppResources.findUpdates,
                    Grupo = AppResources.configuration,
                    Icone = "btnupdate.png",
                    Tela = () =>
                    {
                        // This entry's action checks for updates from the currently shown page
                        // instead of pushing a new one.
                        var mDependerncia = new Dependencias.Atualizacao();
                        mDependerncia.ProcurarAtualizacao(App.Navegador.CurrentPage);
                    }
                });

                Add(new MenuItem
                {
                    Ordem = 4,
                    Nome = AppResources.exit,
                    Grupo = AppResources.configuration,
                    Icone = "btnlogout.png",
                    Tela = Logout
                });

				// Has no Nome, icon or action. It exists only so the serial text appears as its
				// own group header, last because of Ordem 5.
				Add(new MenuItem
				{
					Grupo = getDeviceSerial(),
					Ordem = 5,
				});
            }

            private EnviarDadosPageBO getEnviarDadosBO(){
                return new EnviarDadosPageBO();
            }

            /// <summary>
            /// Returns "Device: " followed by the stored DEV_SERIAL_IMEI preference, which defaults
            /// to empty. It returns "" when the preference service fails the isEmptyOrNull check.
            /// </summary>
            private string getDeviceSerial(){
                iPreferenciasLocais mPreferencia = DependencyService.Get<iPreferenciasLocais>();
                if(!DratevikExtend.isEmptyOrNull(mPreferencia))
                {
                    var devSerial = mPreferencia?.obtemPreferencia("DEV_SERIAL_IMEI", "");
                    return "Device: " + devSerial;
                }
                return "";

            }

            /// <summary>
            /// Clears the logged-in user, closes the drawer, then starts a pop to the root and a
            /// push of LoginPage. Neither call is awaited, so they are started back to back.
            /// </summary>
            private void Logout()
            {
                App.usuarioLogado = null;

                ((MasterDetailPage)App.Navegador.Parent).IsPresented = false;
                App.Navegador.Navigation.PopToRootAsync();
                App.Navegador.Navigation.PushAsync(new LoginPage());
            }

            /// <summary>
            /// Creates a new page instance on every selection, so each type needs a public
            /// parameterless constructor. The cast on the next line needs the navigation page's
            /// parent to be a MasterDetailPage, or it throws InvalidCastException.
            /// </summary>
            private void Navigate(Type page)
            {
                var mPage = (Page)Activator.CreateInstance(page);

                ((MasterDetailPage)App.Navegador.Parent).IsPresented = false;
                App.Navegador.Navigation.PushAsync(mPage, true);
            }

        }

        /// <summary>
        /// Entries with equal Ordem keep their insertion order within a group. Tela is null for
        /// entries that only label a group.
        /// </summary>
        public class MenuItem
        {
            public string Grupo { get; set; }

            public string Nome { get; set; }
            public string Icone { get; set; }
            public Action Tela { get; set; }

            public int Ordem { get; set; }
        }

        public enum ToolbarItemPosition
        {
            Left,
            Right
        }

        #endregion
    }
}
