using System.IO;
using Xunit;

namespace ZalnoTec.Tests
{
    /// <summary>The jobs, each run from the app's start against the hub stand-in, through the screens.</summary>
    public class JobTests
    {
        [Fact]
        public void ConfigureRegistersTheDeviceAndDownloadsTheCompanysUsers()
        {
            using var hub = new Hub();
            var phone = new Phone();
            // An empty timeout keeps the current one, here and at the next start.
            phone.WaitFor("[ConfiguracaoPage]");
            phone.Run("type 6 ");
            Phone.Configured(hub, phone);
            Assert.DoesNotContain("== Erro ==", new Phone(phone.Folder).WaitFor("[LoginPage]"));

            Assert.Equal(1L, hub.Scalar("SELECT COUNT(*) FROM DISPOSITIVO WHERE NOME = 'tablet-test' AND CD_EMPRESA = 7"));
            var users = File.ReadAllText(Path.Combine(phone.Folder, "users.dat"));
            Assert.Contains("joao", users);
            Assert.DoesNotContain("ana", users);
        }

        [Fact]
        public void ConfigureWithAnUnknownCompanyIsReported()
        {
            using var hub = new Hub();
            var phone = new Phone();
            phone.Configure(hub.Url, "441");
            phone.WaitFor("Configuração não encontrada no HUB");
            Assert.Equal(0L, hub.Scalar("SELECT COUNT(*) FROM DISPOSITIVO WHERE NOME = 'tablet-test'"));
        }

        [Fact]
        public void ConfigureWithAnUnreachableHubReportsTheNetworkError()
        {
            // Port 9 (discard) is closed here: the proxy reports the failure as a WebException.
            var phone = new Phone();
            phone.Configure("http://127.0.0.1:9");
            phone.WaitFor("Ocorreu um erro");
        }

        [Fact]
        public void LoginChecksThePasswordOfTheCachedUser()
        {
            using var hub = new Hub();
            var phone = Phone.Configured(hub);

            // An empty password is a failed login, and the loading page closes.
            phone.Run("type " + phone.Number("entry:") + " joao");
            phone.Tap("button: Entrar");
            Assert.DoesNotContain("[LoadingPage]", phone.WaitFor("Falha no login"));
            phone.Run("yes");
            Assert.Contains("Falha no login", phone.Login("joao", "errada"));
            phone.Run("yes");
            phone.Login("joao", "1234");
            phone.WaitFor("[ObjetivoPage]");
        }

        [Fact]
        public void LoginOnlineFetchesTheUsersFromTheHub()
        {
            using var hub = new Hub();
            var phone = Phone.Configured(hub);

            phone.Run("check " + phone.Number("Login online"));
            phone.Login("maria", "abcd");
            phone.WaitFor("[ObjetivoPage]");
        }

        [Fact]
        public void LogoutReturnsToTheLoginScreen()
        {
            using var hub = new Hub();
            var phone = Phone.Configured(hub);
            phone.Login("joao", "1234");
            phone.WaitFor("[ObjetivoPage]");

            phone.Run("menu");
            phone.Tap("Sair");
            phone.WaitFor("[LoginPage]");
        }

        [Fact]
        public void DownloadedServiceOrdersShowTheirMeasurements()
        {
            using var hub = new Hub();
            var phone = Phone.Configured(hub);
            phone.Login("joao", "1234");
            phone.WaitFor("[ObjetivoPage]");

            phone.Run("menu");
            phone.Tap("Baixar operações");
            phone.WaitFor("1002 - Inventário contínuo");
            phone.Tap("1001 - Inventário pré-corte");
            phone.Tap("Baixar ordens de serviço");
            phone.WaitFor("Ordens de serviço baixadas com sucesso");
            phone.Run("no");
            var screen = phone.WaitFor("R1-P10-T001");
            Assert.Contains("R1-P10-T002", screen);
            Assert.Equal("1001", phone.DeviceScalar("SELECT group_concat(DISTINCT CD_ORDEM_SERVICO) FROM SPP_MEDICOES"));
        }
    }
}
