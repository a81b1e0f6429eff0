using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;
using ZalnoTec.Hub;

namespace ZalnoTec.Tests
{
    /// <summary>
    /// The send's log e-mail: order 1060's system configuration turns it on, and ZALNOTEC_SMTP points
    /// the app at the mail stand-in (or at a closed port).
    /// </summary>
    public class EmailTests
    {
        [Fact]
        public void SendWithTheFlagMailsTheLogOverTlsThenTheHubStoresTheRows()
        {
            using var hub = new Hub();
            using var mail = new MailServer("127.0.0.1", 0, Path.Combine(Path.GetTempPath(), "zalnotec-mail-" + Guid.NewGuid().ToString("N")));
            // The app checks the certificate against the machine's trust, which OpenSSL reads from the
            // process's SSL_CERT_FILE when the process first checks one (no test before this one does).
            setenv("SSL_CERT_FILE", mail.CertificateFile, 1);
            Environment.SetEnvironmentVariable("ZALNOTEC_SMTP", "127.0.0.1:" + mail.Port);
            try
            {
                var phone = FinalizedPlotToSend(hub);
                phone.Tap("button: Enviar medições");
                phone.WaitFor("Medições enviadas com sucesso");

                // The page mails the log, then the hub client mails it again with the bulletin attached.
                var messages = Directory.GetFiles(mail.Folder, "message-*.txt").OrderBy(f => f).Select(File.ReadAllText).ToArray();
                Assert.Equal(2, messages.Length);
                Assert.Contains("To: mobile_log@empresa.example, usuario1@cliente.example, usuario2@cliente.example, usuario3@cliente.example\n", messages[0]);
                Assert.Contains("<td>tablet-test</td>", messages[0]);
                Assert.Contains("<td>5060</td><td>R1</td><td>P10</td><td>T060</td><td>1</td>", messages[0]);
                Assert.Equal(1L, hub.Scalar("SELECT COUNT(*) FROM BOLETIM WHERE CD_MEDICAO_PARCELA = 50600"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("ZALNOTEC_SMTP", null);
            }
        }

        [Fact]
        public void WhenTheMailCannotGoNothingIsSent()
        {
            using var hub = new Hub();
            // Port 9 (discard) is closed here.
            Environment.SetEnvironmentVariable("ZALNOTEC_SMTP", "127.0.0.1:9");
            try
            {
                var phone = FinalizedPlotToSend(hub);
                phone.Tap("button: Enviar medições");
                // The unit is skipped: the loading page closes on the list, still to send.
                Assert.Contains("1 - Temporária", phone.WaitFor("[EnviarDadosPage]"));

                Assert.Equal(0L, hub.Scalar("SELECT COUNT(*) FROM BOLETIM"));
                Assert.Equal(0L, phone.DeviceScalar("SELECT COUNT(*) FROM SPP_RESULTADOS2 WHERE FLAG_ENVIADO = 'S'"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("ZALNOTEC_SMTP", null);
            }
        }

        /// <summary>Order 1060 downloaded, its plot answered and finalized, and the send page open.</summary>
        static Phone FinalizedPlotToSend(Hub hub)
        {
            var phone = Phone.WithOrders(hub, "joao", "1234", "1060").OpenPlot("R1-P10-T060", "1 - Temporária");
            phone.Answer("12");
            phone.Tap("Finalizar");
            phone.WaitFor("iconeverde");
            phone.Run("no");
            phone.Run("menu");
            phone.Tap("Enviar dados(1)");
            phone.WaitFor("[EnviarDadosPage]");
            return phone;
        }

        [DllImport("libc")]
        static extern int setenv(string name, string value, int overwrite);
    }
}
