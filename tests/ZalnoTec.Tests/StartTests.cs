/*
 * Starts the app on a new device with no hub and checks that the configuration screen appears
 * first, with its fields and button. Validating a URL without a protocol is refused by the app's
 * own alert.
 */
using Xunit;

namespace ZalnoTec.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewDeviceShowsTheConfigurationScreenOverTheLoginScreen()
        {
            var phone = new Phone();
            var screen = phone.WaitFor("[ConfiguracaoPage]");
            Assert.Contains("Nome do dispositivo", screen);
            Assert.Contains("URL do HUB", screen);
            Assert.Contains("button: Validar", screen);

            // The URL must name its protocol: the app's own alert says so.
            screen = phone.Run("type 5 produto.example");
            Assert.Contains("\"produto.example\"", screen);
            screen = phone.Run("tap 7");
            Assert.Contains("A URL do HUB deve começar com http:// ou https://", screen);
        }
    }
}
