using GalbeVan.Control.Hub;
using GalbeVan.Model.Hub.SOAP;
using Xunit;

namespace ZalnoTec.Tests
{
    public class GalbeVanTests
    {
        static RetornoVersao Versao(string dcr, int num) => new RetornoVersao { DcrVersao = dcr, numVersao = num };

        [Fact]
        public void ComparaVersoes_OffersUpdateOnlyWhenTheHubVersionDiffersOrIsNewer()
        {
            // Another build number always counts as an update.
            Assert.True(Util.ComparaVersoes(Versao("1.0", 9), Versao("1.0", 8)));
            // Same build number: the version names decide, with the separators stripped.
            Assert.True(Util.ComparaVersoes(Versao("1.2.1", 8), Versao("1.2.0", 8)));
            Assert.False(Util.ComparaVersoes(Versao("1.2.0", 8), Versao("1.2.0", 8)));
            Assert.False(Util.ComparaVersoes(Versao("1,1", 8), Versao("1.2", 8)));
        }
    }
}
