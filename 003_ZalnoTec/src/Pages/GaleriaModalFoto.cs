/*
 * Shows the photos of one plot (parcela) in a ListView and lets the user add photos from the
 * gallery or the camera. Each added photo is saved as an SPP_IMAGEM record in App.Database. A
 * long-press action deletes a photo, and tapping a row opens it in FotoPage. The static lista is
 * the ItemsSource. The nested cell class reaches it through that static to remove deleted rows.
 * Each new gallery replaces lista, and OnDisappearing clears and nulls it. FotoPage returns here
 * by building a new gallery from the list copy it was given.
 */
using Android.App;
using Android.OS;
using ZalnoTec.Class;
using ZalnoTec.Custom;
using ZalnoTec.Dependencias;
using ZalnoTec.Model;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZalnoTec.Pages
{
    public class GaleriaModalFoto : PagePadrao
    {
        /// <summary>
        /// DisplayActionSheet returns the tapped label, so these two strings serve both as button
        /// texts and as the values compared to find the user's choice.
        /// </summary>
        string galeria = Resx.AppResources.selectPictureGallery;
        string camera = Resx.AppResources.takePictureCamera;
        string _parcela;
        bool _nivelImagem;

        Label lbCovas;

        /// <summary>
        /// Static so that ListViewWithCheckBox, which has no reference to the page, can remove
        /// deleted items from the list it displays.
        /// </summary>
        static ObservableCollection<ArquivoFoto> lista;
        ObservableCollection<ArquivoFoto> listaRemove = new ObservableCollection<ArquivoFoto>();

        ListView listaImagens;

        #region construtora
        /// <summary>
        /// With listFotos null, the photos come from a disk scan. FotoPage passes its list back,
        /// and that list then replaces the scan result.
        /// </summary>
        public GaleriaModalFoto(string parcela, bool nivelImagem = false, List<ArquivoFoto> listFotos = null)
        {
            _nivelImagem = nivelImagem;

            try
            {
                _parcela = parcela;
                iDevice deviceFiles = DependencyService.Get<iDevice>();

                // A file matches when its name is the plot id, optionally followed by "_<number>",
                // and then the extension, case-insensitive.
                Regex reg = new Regex("^" + Regex.Escape(_parcela) + @"(_\d+)?\.\w+$", RegexOptions.IgnoreCase);
                // Only the file name is tested, so the anchors apply to the name alone. With
                // parcela "12", "12.jpg" and "12_3.JPG" match, but "123.jpg" and "12_a.jpg" do
                // not.
                lista = new ObservableCollection<ArquivoFoto>(deviceFiles.GetFiles().Where(x => reg.IsMatch(System.IO.Path.GetFileName(x.Caminho))));
                // The disk scan above still runs. Its result is discarded here in favour of the
                // passed items.
                if (listFotos != null)
                {
                    lista.Clear();
                    listFotos.ForEach(e => lista.Add(e));
                }

                // Rows are built by ListViewWithCheckBox. Because ItemsSource is the observable
                // lista, adding to or removing from it updates the rows.
                listaImagens = new ListView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = 5,
                    RowHeight = 200,
                    ItemTemplate = new DataTemplate(typeof(ListViewWithCheckBox)),
                    ItemsSource = lista,
                };


                BackgroundColor = Color.White;

                var btnCapturar = new XLabs.Forms.Controls.ImageButton
                {
                    Image = "add_p.png",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Fill,
                    BackgroundColor = Color.Transparent,
                };

                // Extra header buttons handed to setConteudo; only the add button.
                var list = new List<Xamarin.Forms.Button>();
                list.Add(btnCapturar);

                listaImagens.ItemSelected += new EventHandler<SelectedItemChangedEventArgs>(OnSelection);
                btnCapturar.Clicked += async (sender, args) =>
                {
                    // CrossMedia must be initialized before its camera checks and its pick or take
                    // calls.
                    await CrossMedia.Current.Initialize();

                    PermissionStatus status = PermissionStatus.Unknown;
                    // Permission is checked and, if missing, requested once. The result is kept
                    // for the camera branch. The gallery branch does not look at it.
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
                    if (status != PermissionStatus.Granted)
                    {
                        status = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
                    }

                    if (galeria == null) galeria = $"Galeria";
                    if (camera == null) camera = "Câmera";
                    // Cancel, or dismissing the sheet, returns a value equal to neither label, so
                    // control reaches the final else and nothing is saved.
                    var action = await DisplayActionSheet("Choose an option", "Cancel", null, galeria, camera);

                    //Verifica aonde a foto será piscada
                    string arquivo = null;
                    if (action == galeria)
                    {
                        arquivo = await salvarImagemGaleriaAsync();
                    }
                    else if (action == camera)
                    {
                        // Refuses if the device has no camera, cannot take photos, or camera
                        // permission is still not granted after the request.
                        if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported || status != PermissionStatus.Granted)
                        {
                            await DisplayAlert(Resx.AppResources.semCamera, Resx.AppResources.noCameraAvaliable, Resx.AppResources.ok);
                            return;
                        }


                        // Small size at quality 50, stored under a "fotos" directory with the plot
                        // id as the file name.
                        var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            PhotoSize = PhotoSize.Small,
                            CompressionQuality = 50,
                            Directory = "fotos",
                            Name = _parcela
                        });

                        if (!file.isEmptyOrNull())
                            arquivo = file.Path;
                    }
                    else
                    {
                        return;
                    }

                    if (!arquivo.isEmptyOrNull())
                    {
                        try
                        {
                            // The group code is stored only at group levels 2 and 3. For example,
                            // CD_NIVEL_GRUPO 1 leaves CD_GRUPO null.
                            int? cdGrupo = null;
                            if (App.Respondendo.CD_NIVEL_GRUPO == 2 ||
                                 App.Respondendo.CD_NIVEL_GRUPO == 3)
                            {
                                cdGrupo = App.Respondendo.CD_GRUPO;
                            }
                            

                            // Without nivelImagem, the record is tied to the current plot through
                            // NRO_PARCELA and CD_PARCELA. With it, those two fields are not set
                            // and the image belongs only to the measurement.
                            if (!nivelImagem)
                            {
                                // DATA_HORA is stored as text in the device's current culture
                                // format.
                                var img = new SPP_IMAGEM
                                {
                                    CD_OBJETIVO_MEDICAO = App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO,
                                    CD_MEDICAO = App.Respondendo.MEDICAO.CD_MEDICAO,
                                    ID_REGIAO = App.Respondendo.MEDICAO.ID_REGIAO,
                                    ID_PROJETO = App.Respondendo.MEDICAO.ID_PROJETO,
                                    CD_TALHAO = App.Respondendo.MEDICAO.CD_TALHAO,
                                    NRO_PARCELA = App.Respondendo.PARCELA.NRO_PARCELA,
                                    CD_PARCELA = App.Respondendo.PARCELA.CD_PARCELA,
                                    CD_MEDICAO_PLANTIO = App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO,
                                    CD_UNIDADE_GESTAO = App.Respondendo.MEDICAO.CD_UNIDADE_GESTAO,
                                    CD_GRUPO = cdGrupo,
                                    IMAGEM = arquivo,
                                    DATA_HORA = DateTime.Now.ToString(),
                                };

                                App.Database.Save(img);
                            }
                            else
                            {
                                var img = new SPP_IMAGEM
                                {
                                    CD_OBJETIVO_MEDICAO = App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO,
                                    CD_MEDICAO = App.Respondendo.MEDICAO.CD_MEDICAO,
                                    ID_REGIAO = App.Respondendo.MEDICAO.ID_REGIAO,
                                    ID_PROJETO = App.Respondendo.MEDICAO.ID_PROJETO,
                                    CD_TALHAO = App.Respondendo.MEDICAO.CD_TALHAO,
                                    CD_UNIDADE_GESTAO = App.Respondendo.MEDICAO.CD_UNIDADE_GESTAO,
                                    CD_MEDICAO_PLANTIO = App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO,
                                    CD_GRUPO = cdGrupo,
                                    IMAGEM = arquivo,
                                    DATA_HORA = DateTime.Now.ToString(),
                                };

                                App.Database.Save(img);
                            }

                            // The row appears only after the database save has returned without
                            // throwing.
                            lista.Add(new ArquivoFoto { Caminho = arquivo });
                        }
                        catch (Exception)
                        {
                            await DisplayAlert(Resx.AppResources.erro, Resx.AppResources.cameraError, Resx.AppResources.ok);
                            await Navigation.PopModalAsync(true);
                        }
                    }
                    return;
                };


                var barLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10, 10),
                    BackgroundColor = Color.White,
                    Children = { listaImagens }
                };

                // Title plus the add button. The search field is hidden after the content is set.
                setConteudo(Resx.AppResources.photoGallery, barLayout, list);
                eBusca.IsVisible = false;
            }
            catch (Exception e)
            {
                // A constructor cannot await, so the alert is only started. The page is still
                // created, possibly without content.
                DisplayAlert(Resx.AppResources.memoria, e.Message, Resx.AppResources.ok);
            }
        }
        #endregion        

        /// <summary>
        /// Picks a photo and copies it into the app's external Pictures/fotos folder under a name
        /// that is not yet taken. It returns the new path, or null when nothing was picked or the
        /// copy failed. PickPhotoAsync runs outside the try, so only failures after picking are
        /// caught here.
        /// </summary>
        async Task<string> salvarImagemGaleriaAsync()
        {
            var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
            {
                PhotoSize = PhotoSize.Small,
                CompressionQuality = 50,
            });
            try
            {
                if (!file.isEmptyOrNull())
                {
                    // GetExternalFilesDir gives an Android app-specific directory, so this path
                    // exists only on Android.
                    string folder = System.IO.Path.Combine(Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures).Path, "fotos");
                    if (!System.IO.Directory.Exists(folder))
                    {
                        System.IO.Directory.CreateDirectory(folder);
                    }

                    // The suffix starts at the current file count of the folder, e.g. 3 files gives
                    // "<parcela>_3.jpg", and is raised until the name is not already used.
                    int indice = System.IO.Directory.GetFiles(folder).Length;
                    string numero = indice.ToString();
                    string local = System.IO.Path.Combine(folder, _parcela + "_" + numero + ".jpg");
                    while (System.IO.File.Exists(local))
                    {
                        numero = (++indice).ToString();
                        local = System.IO.Path.Combine(folder, _parcela + "_" + numero + ".jpg");
                    }

                    // The original picked file stays where it is. Overwrite is allowed, but the
                    // loop above has already chosen a free name.
                    System.IO.File.Copy(file.Path, local, true);

                    return local;
                }
            }

            catch
            {
                // After the alert, control falls through to the null return.
                await DisplayAlert(Resx.AppResources.error, Resx.AppResources.errorOnCaptureImageFromGallery, Resx.AppResources.ok);
            }
            return null;
        }

        /// <summary>
        /// The pop is not awaited, so the forced collection runs while the modal is still closing.
        /// Returning true suppresses the default back handling.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {

            Navigation.PopModalAsync(true);
            GC.Collect();

            return true;
        }

        /// <summary>
        /// Empties and drops the shared static list. Anything that needs these items afterwards
        /// must already hold its own copy, as FotoPage does.
        /// </summary>
        protected override void OnDisappearing()
        {
            lista.Clear();
            listaImagens = null;
            lista = null;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Deletes the file only. A new iDevice instance is fetched on each call, and neither lista
        /// nor the database is touched.
        /// </summary>
        public void Deleta(string caminho)
        {
            iDevice deviceFiles = DependencyService.Get<iDevice>(DependencyFetchTarget.NewInstance);
            deviceFiles.Deleta(caminho);
        }

        /// <summary>
        /// ItemSelected also fires with a null item when the selection is cleared, so that case is
        /// ignored.
        /// </summary>
        void OnSelection(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }

            ArquivoFoto ArquivoFoto = (ArquivoFoto)e.SelectedItem;

            var image = new Image
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 5,
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromFile(ArquivoFoto.Caminho)
            };

            // ToList copies the items, so FotoPage keeps them even after OnDisappearing clears and
            // nulls the static lista.
            var foto = new FotoPage(image, _parcela, _nivelImagem, lista.ToList());
            Navigation.PushModalAsync(foto, true);
        }

        #region listViewImage
        /// <summary>
        /// One row per photo: an image of the file at Caminho, with a delete context action.
        /// </summary>
        public class ListViewWithCheckBox : ViewCell
        {
            Image imgChk = new Image
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 5,
                Aspect = Aspect.AspectFit
            };

            public ListViewWithCheckBox()
            {

                imgChk.SetBinding(Image.SourceProperty, "Caminho");
                var deleta = new MenuItem { Text = Resx.AppResources.deletar };
                // Binding "." makes the parameter the row's whole ArquivoFoto, which the click
                // handler reads back.
                deleta.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                // The steps run in order: delete the file, remove the row, then delete the
                // SPP_IMAGEM whose IMAGEM equals the path. Any exception is swallowed, and the
                // later steps are skipped. If no record matches, FirstOrDefault returns null,
                // img.Id throws, and the file and the row are already gone.
                deleta.Clicked += async (sender, e) =>
                {
                    try
                    {
                        var mi = ((MenuItem)sender);
                        string caminho = ((ArquivoFoto)mi.CommandParameter).Caminho;

                        iDevice deviceFiles = DependencyService.Get<iDevice>(DependencyFetchTarget.NewInstance);
                        deviceFiles.Deleta(caminho);
                        lista.Remove((ArquivoFoto)mi.CommandParameter);

                        var img = App.Database.Get<SPP_IMAGEM>().Where(a => a.IMAGEM == caminho).FirstOrDefault();
                        App.Database.Delete<SPP_IMAGEM>(img.Id);

                    }
                    catch (Exception)
                    { }

                };

                // Context actions are shown on a long press of the row.
                ContextActions.Add(deleta);

                View = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,

                    HeightRequest = 200,
                    Children =
                    {
                        imgChk,
                }
                };
            }

            /// <summary>
            /// BindingContext can become null when the cell is unbound, so the cast and the file
            /// lookup run only for a real item.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();

                if (BindingContext != null)
                {
                    ArquivoFoto ArquivoFoto = (ArquivoFoto)BindingContext;
                    imgChk.Source = ImageSource.FromFile(ArquivoFoto.Caminho);

                }
            }
        }
        #endregion

    }
}
