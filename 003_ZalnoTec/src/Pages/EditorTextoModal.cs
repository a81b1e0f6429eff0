/*
 * Modal page for editing the observation text of the current measurement and parcel held in
 * App.Respondendo. On appearing it finds the matching SPP_RESULTADOS2 row and shows its
 * DCR_OBSERVACAO in an editor. Pressing back writes the edited text to that same row, then closes
 * two modal pages.
 */
using Acr.UserDialogs;
using ZalnoTec.Model;
using ZalnoTec.Resx;
using System;
using System.Linq;
using Xamarin.Forms;

namespace ZalnoTec.Pages
{
    public class EditorTextoModal : PagePadrao
    {
        /// <summary>
        /// Created in the constructor; read when the page appears and again on back.
        /// </summary>
        Editor editor;

        public EditorTextoModal()
        {
            StackLayout sl = new StackLayout() { Padding = new Thickness(5, 10) };
            sl.Children.Add(editor = new Editor() { BackgroundColor = Color.FromHex("#F8F8F8"), TextColor = Color.Black, HeightRequest = 200 });

            setConteudo(AppResources.note, sl, null);

            eBusca.IsVisible = false;
        }

        /// <summary>
        /// Loads the text only when a matching row exists; otherwise the editor keeps its current
        /// text.
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                var salvaIdMedicaoParcela = App.Respondendo.PARCELA.CD_MEDICAO_PARCELA;
                var salvaIdMedicao = App.Respondendo.MEDICAO.CD_MEDICAO;

                SPP_RESULTADOS2 selected;
                // With "nivel2", only rows at level 1 or 2 match; otherwise the level is ignored.
                // The first match wins. OnBackButtonPressed repeats this lookup, so both must stay
                // identical to read and write the same row.
                if (App.Respondendo.nivelTotal == "nivel2")
                {
                    selected = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_MEDICAO_PARCELA == salvaIdMedicaoParcela && a.CD_MEDICAO == salvaIdMedicao && (a.CD_NIVEL == 2 || a.CD_NIVEL == 1)).FirstOrDefault();
                }
                else
                {
                    selected = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_MEDICAO_PARCELA == salvaIdMedicaoParcela && a.CD_MEDICAO == salvaIdMedicao).FirstOrDefault();
                }

                if (selected != null)
                {
                    editor.Text = selected.DCR_OBSERVACAO;
                }
            }
            catch (Exception) { }
        }

        protected override void OnDisappearing()
        {
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                var text = editor.Text;
                var salvaIdMedicaoParcela = App.Respondendo.PARCELA.CD_MEDICAO_PARCELA;
                var salvaIdMedicao = App.Respondendo.MEDICAO.CD_MEDICAO;

                SPP_RESULTADOS2 selected;
                if (App.Respondendo.nivelTotal == "nivel2")
                {
                    selected = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_MEDICAO_PARCELA == salvaIdMedicaoParcela && a.CD_MEDICAO == salvaIdMedicao && (a.CD_NIVEL == 2 || a.CD_NIVEL == 1)).FirstOrDefault();
                }
                else
                {
                    selected = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_MEDICAO_PARCELA == salvaIdMedicaoParcela && a.CD_MEDICAO == salvaIdMedicao).FirstOrDefault();
                }

                // A null editor text skips the update, leaving the stored observation as it was.
                if (text != null)
                {
                    // Every apostrophe becomes a space, so "it's" is stored as "it s".
                    selected.DCR_OBSERVACAO = text.Replace("'", " ");

                    App.Database.UpdateTable(selected);
                }
            }
            catch (Exception ex)
            {
                //erro no update
                DisplayAlert(AppResources.erro, ex.Message, AppResources.ok);
            }
            // Two pops close this modal and the one beneath it. Returning true stops the
            // platform's own back handling.
            Navigation.PopModalAsync(true);
            Navigation.PopModalAsync(true);
            return true;
        }
    }
}
