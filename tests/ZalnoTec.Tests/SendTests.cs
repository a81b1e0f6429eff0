/*
 * The tests cover sending finalized plots to the hub, the update check and download, the exchange
 * with the GIS app, and starting the app from an intent. FinalizePlot takes a plot from the
 * measurement list to finalized and back to that list, so calls can be chained over several
 * stands. Printed redirects Console.Out while a command runs, which lets a test assert on the
 * requests and toasts the phone prints. Each test uses its own Hub, disposed by using, and checks
 * both databases through hub.Scalar and phone.DeviceScalar.
 */
using System;
using System.IO;
using Xunit;

namespace ZalnoTec.Tests
{
    /// <summary>Sending to the hub, the update, the GIS app round trip and the start at a plot from an intent.</summary>
    public class SendTests
    {
        /// <summary>Answers the plot of the stand with the values (and takes a photo), validates and finalizes it, and returns to the measurement list.</summary>
        static void FinalizePlot(Phone phone, string stand, string plot, bool photo, params string[] values)
        {
            phone.OpenPlot(stand, plot);
            // The values are answered in field order, one Answer per field.
            foreach (var value in values)
                phone.Answer(value);
            if (photo)
            {
                // The photo path opens the photo screen, adds an image through the "Tirar foto"
                // choice, and waits for a .jpg name before returning to the variables screen.
                phone.Tap("Norbebex (btnTakePhotoExclamtion.png)");
                phone.Tap("(add_p.png)");
                phone.Run("answer Tirar foto");
                phone.WaitFor(".jpg");
                phone.Tap("(btnvoltar.png)");
                phone.WaitFor("[VariaveisPage]");
            }
            // Validar is run and its result dismissed before Finalizar. After finalizing, the
            // prompt on the plot list is declined and the bar's back arrow returns to the
            // measurement list.
            phone.Tap("Validar");
            phone.WaitFor("Validação concluída");
            phone.Run("no");
            phone.Tap("Finalizar");
            phone.WaitFor("[ParcelasPage]");
            phone.Run("no");
            phone.Tap("<- (bar)");
            phone.WaitFor("[ObjetivoPage]");
        }

        /// <summary>Runs the command and returns what the phone prints on the console (the Android stand-in's requests and toasts), waiting until it prints the text if one is given.</summary>
        internal static string Printed(Phone phone, string command, string until = null)
        {
            // The original writer is kept so the finally block can restore it even when Run
            // throws. Otherwise the console would stay redirected for whatever runs next.
            var console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                phone.Run(command);
                // When until is given, "show" is polled up to 50 times until the text appears. If
                // it never appears, the text captured so far is returned without failing, and the
                // caller's assertion reports it.
                for (int i = 0; i < 50 && until != null && !printed.ToString().Contains(until); i++)
                    phone.Run("show");
            }
            finally { Console.SetOut(console); }
            // The returned text also holds whatever the extra "show" commands printed.
            return printed.ToString();
        }

        static Phone LoggedIn(Hub hub)
        {
            // The phone is configured and logged in but has no orders downloaded, and it stops on
            // the measurement list.
            var phone = Phone.Configured(hub);
            phone.Login("joao", "1234");
            phone.WaitFor("[ObjetivoPage]");
            return phone;
        }

        [Fact]
        public void SendPostsEachManagementUnitAndMarksItsDataSent()
        {
            using var hub = new Hub();
            var phone = Phone.WithOrders(hub, "joao", "1234", "1001", "1002");
            // Only the first plot takes a photo, so exactly one image is expected on the hub.
            FinalizePlot(phone, "R1-P10-T001", "1 - Temporária", true, "12", "25", "18");
            FinalizePlot(phone, "R2-P20-T010", "1 - Permanente", false, "30", "40");

            phone.Run("menu");
            // The "(2)" in the label matches the two finalized plots waiting to be sent.
            phone.Tap("Enviar dados(2)");
            phone.WaitFor("R2-P20-T010");
            phone.Tap("button: Enviar medições");
            phone.WaitFor("Medições enviadas com sucesso");
            phone.Run("no");

            // The hub's BOLETIM holds the two management units 31 and 32, one for each stand sent.
            // The single ImagemXML row falls under unit 31, the stand with the photo.
            Assert.Equal("31,32", hub.Scalar("SELECT group_concat(UNIDADE_GESTAO) FROM (SELECT DISTINCT UNIDADE_GESTAO FROM BOLETIM ORDER BY 1)"));
            Assert.Equal(1L, hub.Scalar("SELECT COUNT(*) FROM BOLETIM WHERE TABELA = 'ImagemXML' AND UNIDADE_GESTAO = '31'"));
            // After a successful send, no device result and no image is left without the sent
            // flag.
            Assert.Equal(0L, phone.DeviceScalar("SELECT COUNT(*) FROM SPP_RESULTADOS2 WHERE FLAG_ENVIADO IS NOT 'S'"));
            Assert.Equal("S", phone.DeviceScalar("SELECT group_concat(ENVIADO) FROM SPP_IMAGEM"));
            phone.WaitFor("[ObjetivoPage]");
            phone.Run("menu");
            // With nothing pending, the menu label loses its count and the send button is
            // disabled.
            Assert.DoesNotContain("Enviar dados(", phone.Text);
            phone.Tap("Enviar dados");
            phone.WaitFor("Enviar medições (disabled)");
        }

        [Fact]
        public void AHubErrorShowsItsMessageAndLeavesTheDataUnsent()
        {
            using var hub = new Hub();
            var phone = Phone.WithOrders(hub, "joao", "1234", "1001");
            FinalizePlot(phone, "R1-P10-T001", "1 - Temporária", false, "12", "25", "18");
            // Emptying DISPOSITIVO on the hub makes it answer the send with the error message
            // checked below.
            hub.Scalar("DELETE FROM DISPOSITIVO");

            phone.Run("menu");
            phone.Tap("Enviar dados(1)");
            phone.WaitFor("R1-P10-T001");
            phone.Tap("button: Enviar medições");
            phone.WaitFor("Erro de comunicação com o HUB : nao.liberado");
            // The failed send leaves every device result unflagged and writes nothing to BOLETIM.
            Assert.Equal(0L, phone.DeviceScalar("SELECT COUNT(*) FROM SPP_RESULTADOS2 WHERE FLAG_ENVIADO = 'S'"));
            Assert.Equal(0L, hub.Scalar("SELECT COUNT(*) FROM BOLETIM"));
        }

        [Fact]
        public void UpdateIsOfferedForANewerVersionAndItsPackageIsHandedToTheInstaller()
        {
            using var hub = new Hub();
            var phone = LoggedIn(hub);
            // With every row set to version 1, no newer version exists. Raising row 2 to version 2
            // later is what triggers the offer.
            hub.Scalar("UPDATE VERSAO_APK SET DCR_VERSAO = '1.0', NUM_VERSAO = 1");
            phone.Run("menu");
            phone.Tap("Procurar atualizações");
            phone.WaitFor("O aplicativo já está na versão mais recente.");
            phone.Run("no");

            hub.Scalar("UPDATE VERSAO_APK SET DCR_VERSAO = '1.1', NUM_VERSAO = 2 WHERE CD_VERSAO = 2");
            phone.Tap("Procurar atualizações");
            phone.WaitFor("Nova versão disponível");
            // "yes" starts the download. Printed polls until the install request appears, which is
            // handed a content URI, and the package file is left in the app's Download folder.
            var printed = Printed(phone, "yes", "Install package");
            Assert.Contains("Install package: content://br.com.dratevik.inventario.fileprovider/download/analytics.apk", printed);
            Assert.True(File.Exists(Path.Combine(phone.Folder, "sdcard/Android/data/br.com.dratevik.inventario/files/Download/analytics.apk")));

            // Without the hub, the loading dialog is closed before the error shows.
            hub.Dispose();
            phone.Tap("Procurar atualizações");
            Assert.DoesNotContain("Carregando", phone.WaitFor("Sem conexão com a internet"));
        }

        [Fact]
        public void APackageSignedWithAnotherCertificateIsRefused()
        {
            using var hub = new Hub();
            var phone = LoggedIn(hub);
            // Pointing version 2 at another file makes the download fail the signature check, and
            // no package is left behind.
            hub.Scalar("UPDATE VERSAO_APK SET ARQUIVO = 'assinatura-errada.apk' WHERE CD_VERSAO = 2");
            phone.Run("menu");
            phone.Tap("Procurar atualizações");
            phone.WaitFor("Nova versão disponível");
            phone.Run("yes");
            phone.WaitFor("Pacote de atualização inválido.");
            Assert.False(File.Exists(Path.Combine(phone.Folder, "sdcard/Android/data/br.com.dratevik.inventario/files/Download/analytics.apk")));
        }
    
        [Fact]
        public void APlotPickedInTheGisAppOpensItsVariablesAfterTheGpsQuestion()
        {
            using var hub = new Hub();
            var phone = LoggedIn(hub);
            // With no measurements stored, the request goes with the default key.
            Assert.Contains("\"application_key\": \"norbebex_analytics_17\"", Printed(phone, "tap " + phone.Number("toolbar: Norbebex"), "StartActivityForResult"));
            // "cancel" closes the GIS request before the orders are downloaded.
            phone.Run("cancel");
            phone.Download("1001", "1002");
            // A measurement opened before stays loaded; the picked plot belongs to another one.
            phone.Tap("R2-P20-T010");
            phone.WaitFor("[ParcelasPage]");
            phone.Tap("<- (bar)");
            phone.WaitFor("[ObjetivoPage]");

            // The request is a SELECT that includes plot 90012. The result then names that plot,
            // the GPS-off prompt is declined with "no", and its variables screen opens.
            var request = Printed(phone, "tap " + phone.Number("toolbar: Norbebex"), "StartActivityForResult");
            Assert.Contains("\"action\": \"SELECT\"", request);
            Assert.Contains("90012", request);
            phone.Run("result {\"success\":true,\"message\":\"\",\"return_obj\":[90012]}");
            phone.WaitFor("GPS desligado");
            phone.Run("no");
            var screen = phone.WaitFor("[VariaveisPage]");
            Assert.Contains("2 - Temporária", screen);
            Assert.Contains("DECLIVIDADE", screen);
        }

        [Fact]
        public void TheGisAppIsCalledFromThePlotListAndItsOtherAnswersAreHandled()
        {
            using var hub = new Hub();
            var phone = Phone.WithOrders(hub, "joao", "1234", "1001");
            // The download's map sync is still waiting: its answer names no plot.
            Assert.DoesNotContain("Toast", Printed(phone, "result {\"success\":true,\"message\":\"\",\"return_obj\":[]}"));
            phone.WaitFor("[ObjetivoPage]");

            phone.Tap("R1-P10-T001");
            phone.WaitFor("[ParcelasPage]");
            // From the plot list, the request is limited to this stand's plots and starts with 0.
            Assert.Contains("CD_PARCELA IN (0,90011,90012,90013)", Printed(phone, "tap " + phone.Number("toolbar: Norbebex"), "StartActivityForResult"));
            // An unsuccessful answer shows its message as a toast.
            Assert.Contains("Toast: Nenhuma parcela", Printed(phone, "result {\"success\":false,\"message\":\"Nenhuma parcela\",\"return_obj\":[]}"));
            phone.Run("context " + phone.Number("2 - Temporária"));
            // "Abrir no mapa" from the plot's context menu asks for that single plot, and
            // cancelling that request shows the general error toast.
            Assert.Contains("CD_PARCELA = 90012", Printed(phone, "tap " + phone.Number("Abrir no mapa"), "StartActivityForResult"));
            Assert.Contains("Toast: Erro geral", Printed(phone, "cancel"));
        }

        [Fact]
        public void AnIntentWithAPlotStartsTheAppOnIt()
        {
            using var hub = new Hub();
            // This first phone only prepares the folder with order 1001, which later phones
            // reopen.
            var folder = Phone.WithOrders(hub, "joao", "1234", "1001").Folder;

            // The second argument carries the intent value, so this phone starts straight on plot
            // 50012.
            var phone = new Phone(folder, "CD_MEDICAO_PARCELA=50012");
            Assert.Contains("2 - Temporária", phone.WaitFor("[VariaveisPage]"));
            foreach (var value in new[] { "12", "25", "18" })
                phone.Answer(value);
            // Finalizar validates and then finalizes, which sets the plot's flag to "S".
            phone.Tap("Finalizar");
            phone.WaitFor("Validação concluída com sucesso.");
            Assert.Equal("S", phone.DeviceScalar("SELECT FLAG_FINALIZADO FROM SPP_MEDICOES_PARCELAS WHERE CD_MEDICAO_PARCELA = 50012"));
            // An intent that carries DATA instead of a plot code starts on the measurement list.
            new Phone(folder, "DATA=norbebexanalitycs://cdusosolo?id=3101").WaitFor("[ObjetivoPage]");
            // A plot code that the device does not hold starts the app as usual.
            new Phone(folder, "CD_MEDICAO_PARCELA=99999").WaitFor("[ObjetivoPage]");
        }
    }
}
