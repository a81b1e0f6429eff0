/*
 * Tests for the variables screen's toolbar tools (area calculation, height toggle, stem chart,
 * note, stand information, results table, photos and validation), each starting from a phone with
 * order 1030 open on one plot. Every test builds its own Hub and Phone through OnPlot, then
 * answers items with Phone.Answer, which always types into the first entry on the screen. Results
 * are checked on the returned screen text and on rows that DeviceScalar reads from the device's
 * database, so an assertion covers both what is shown and what is stored.
 */
using System;
using System.IO;
using Xunit;

namespace ZalnoTec.Tests
{
    /// <summary>
    /// The tools on the variables screen's toolbar, on the plots of order 1030: R3-P30-T030 holds
    /// plots 1 (free area), 2 (fixed), 3 (circular) and 4 (agrosilvopastoral) of an objective that
    /// asks for a photo and has a height item; R3-P30-T031 is a cubing measurement.
    /// </summary>
    public class PlotToolsTests
    {
        /// <summary>A phone with order 1030 on the variables screen of the plot.</summary>
        static Phone OnPlot(Hub hub, string stand, string plot)
        {
            // OnPlot logs in as joao, downloads order 1030 and accepts going on without a GPS fix.
            return Phone.WithOrders(hub, "joao", "1234", "1030").OpenPlot(stand, plot);
        }

        /// <summary>The plot variable, then DAP and height of tree 1: the last item is saved.</summary>
        static void AnswerTree(Phone phone)
        {
            // The plot variable is answered first, then tree 1's DAP and height; after the last
            // item the row is saved, which the area tests need before they open the area tool.
            phone.Answer("5");
            phone.Answer("20");
            phone.Answer("18");
        }

        [Fact]
        public void FreeAreaIsStoredAndShownAndAValueThatDoesNotParseIsRefused()
        {
            using var hub = new Hub();
            var phone = OnPlot(hub, "R3-P30-T030", "1 - Temporária");
            AnswerTree(phone);
            // The button shows the plot's current area in parentheses.
            phone.Tap("Calcular área(0)");
            phone.WaitFor("L - Livre");

            // A value that does not parse is refused with an error, and the stored area stays 0.
            phone.Answer("abc");
            Assert.Contains("Ocorreu um erro", phone.Tap("OK"));
            Assert.Equal(0.0, phone.DeviceScalar("SELECT AREA_PARCELA FROM SPP_MEDICOES_PARCELAS WHERE CD_MEDICAO_PARCELA = 50300"));
            phone.Run("yes");
            phone.Answer("250");
            phone.Tap("OK");
            phone.WaitFor("Dados salvos com sucesso");
            phone.Run("yes");
            phone.WaitFor("Calcular área(250)");
            Assert.Equal(250.0, phone.DeviceScalar("SELECT AREA_PARCELA FROM SPP_MEDICOES_PARCELAS WHERE CD_MEDICAO_PARCELA = 50300"));
            // The free area is also stored as a result value of the plot, not only on the plot
            // row.
            Assert.Equal(250.0, phone.DeviceScalar("SELECT VLR_VARIAVEL FROM SPP_RESULTADOS2 WHERE CD_MEDICAO_PARCELA = 50300 AND CD_CHAVE = 340"));
        }

        [Fact]
        public void CircularPlotStoresTheRadiusAndItsAreaButNotARadiusThatDoesNotParse()
        {
            using var hub = new Hub();
            var phone = OnPlot(hub, "R3-P30-T030", "3 - Temporária");
            AnswerTree(phone);
            phone.Tap("Calcular área(0)");
            phone.WaitFor("RAIO");

            // A radius that does not parse asks for the field again, and no radius result is
            // written.
            phone.Answer("x");
            Assert.Contains("Preencha", phone.Tap("OK"));
            phone.Run("yes");
            Assert.Equal(0L, phone.DeviceScalar("SELECT COUNT(*) FROM SPP_RESULTADOS2 WHERE CD_CHAVE = 341"));
            phone.Answer("10");
            phone.Tap("OK");
            phone.WaitFor("Dados salvos com sucesso");
            phone.Run("yes");
            // The area is derived from the radius: π × 10² = 314.16, shown as 314.
            phone.WaitFor("Calcular área(314)");
            Assert.Equal(10.0, phone.DeviceScalar("SELECT VLR_VARIAVEL FROM SPP_RESULTADOS2 WHERE CD_MEDICAO_PARCELA = 50302 AND CD_CHAVE = 341"));
        }

        [Fact]
        public void FixedPlotTakesTheSizeOfTheChosenOperation()
        {
            using var hub = new Hub();
            var phone = OnPlot(hub, "R3-P30-T030", "2 - Temporária");
            AnswerTree(phone);
            // The fixed plot starts at 400, and picker choice 1 is the 600 m² size.
            phone.Tap("Calcular área(400)");
            phone.WaitFor("Parcela fixa 600 m²");

            phone.Run("pick " + phone.Number("picker:") + " 1");
            phone.Tap("OK");
            phone.WaitFor("Dados salvos com sucesso");
            phone.Run("yes");
            phone.WaitFor("Calcular área(600)");
            Assert.Equal(600.0, phone.DeviceScalar("SELECT AREA_PARCELA FROM SPP_MEDICOES_PARCELAS WHERE CD_MEDICAO_PARCELA = 50301"));
            // group_concat(DISTINCT ...) yields a single value only when every result row of the
            // plot carries the same size code.
            Assert.Equal("331", phone.DeviceScalar("SELECT group_concat(DISTINCT CD_TAMANHO_PARCELA) FROM SPP_RESULTADOS2 WHERE CD_MEDICAO_PARCELA = 50301"));
        }

        [Fact]
        public void AgrosilvopastoralAreaIsTheMeanLengthTimesTheMeanWidth()
        {
            using var hub = new Hub();
            var phone = OnPlot(hub, "R3-P30-T030", "4 - Temporária");
            phone.Answer("5");
            phone.Tap("Calcular área(0)");
            phone.WaitFor("COMPRIMENTO");

            // Width: 10/2 + 20 + 10/2 = 30. Length: a base row of 40 and an extra row of 44.
            int widthLeft = phone.Number("entry: \"0\""), widthCentre = widthLeft + 2, lengthAdd = widthLeft + 4;
            phone.Run("type " + widthLeft + " 10");
            phone.Run("type " + widthCentre + " 20");
            phone.Run("tap " + lengthAdd);
            // The new length row comes first, the base row last.
            phone.Run("type " + (lengthAdd + 3) + " 44");
            phone.Run("type " + (lengthAdd + 6) + " 40");
            // The last width value completes the inputs, so the area becomes mean length 42 (40
            // and 44) times width 30, which is 1260.
            phone.Run("type " + (widthLeft + 1) + " 10");
            phone.WaitFor("Área: 1260");
            phone.Run("back");
            phone.WaitFor("Calcular área(1260)");
            Assert.Equal(1260.0, phone.DeviceScalar("SELECT AREA_PARCELA FROM SPP_MEDICOES_PARCELAS WHERE CD_MEDICAO_PARCELA = 50303"));
            // The mean length and the width are stored as level-2 results, ordered by key, with
            // key 30 left out.
            Assert.Equal("8=42.0 9=30.0", phone.DeviceScalar("SELECT group_concat(CD_CHAVE || '=' || VLR_VARIAVEL, ' ') FROM (SELECT * FROM SPP_RESULTADOS2 WHERE CD_MEDICAO_PARCELA = 50303 AND CD_NIVEL = 2 AND CD_CHAVE <> 30 ORDER BY CD_CHAVE)"));
        }

        [Fact]
        public void HeightToggleLeavesOutTheHeightItem()
        {
            using var hub = new Hub();
            var phone = OnPlot(hub, "R3-P30-T030", "1 - Temporária");
            phone.Answer("5");
            // After the DAP, focus moves to the height item.
            Assert.Contains("tap: ALTURA", phone.Answer("20"));
            phone.Answer("18");

            // The icon switches from "on" to off, and from then on the height is skipped.
            Assert.Contains("Altura (btnaltura.png)", phone.Tap("Altura (btnalturaon.png)"));
            var screen = phone.Answer("22");
            Assert.Contains("tap: DAP", screen);
            // The answer 22 becomes the DAP of tree 2, focus returns to DAP, and tree 3 follows
            // with no height; "\r" is removed so the match does not depend on line endings.
            Assert.Contains("Árvore\n3", screen.Replace("\r", ""));
        }

        [Fact]
        public void StemChartOfACubingTreeShowsItsSections()
        {
            using var hub = new Hub();
            var phone = OnPlot(hub, "R3-P30-T031", "1 - Cubagem");
            // The six answers for the cubing tree; each chart series below is built from them.
            foreach (var value in new[] { "24", "20", "0.3", "26", "1.3", "24" })
                phone.Answer(value);

            var chart = phone.Tap("Altura (btnaltura.png)");
            Assert.Contains("[GraficoAlturaModal]", chart);
            // Series 2 mirrors series 1 with negated x values, and series 3 joins the two points
            // at height 1.3.
            Assert.Contains("series 1: (0; 20) (24; 1.3) (26; 0.3)", chart);
            Assert.Contains("series 2: (0; 20) (-24; 1.3) (-26; 0.3)", chart);
            Assert.Contains("series 3: (-24; 1.3) (24; 1.3)", chart);
            phone.Run("back");
            phone.WaitFor("[VariaveisPage]");
        }

        [Fact]
        public void NoteIsKeptWithThePlotsResultsAndShownAgain()
        {
            using var hub = new Hub();
            var phone = OnPlot(hub, "R3-P30-T030", "1 - Temporária");
            phone.Answer("5");
            phone.Tap("Observação");
            phone.WaitFor("[EditorTextoModal]");

            // The note is saved when the editor is left with "back".
            phone.Run("type " + phone.Number("editor:") + " Cupins na linha 2");
            phone.Run("back");
            phone.WaitFor("[VariaveisPage]");
            Assert.Equal("Cupins na linha 2", phone.DeviceScalar("SELECT DCR_OBSERVACAO FROM SPP_RESULTADOS2 WHERE CD_MEDICAO_PARCELA = 50300"));
            // Opening the note again shows the stored text in the editor.
            Assert.Contains("editor: \"Cupins na linha 2\"", phone.Tap("Observação"));
        }

        [Fact]
        public void StandInformationAndTreesTableOfThePlot()
        {
            using var hub = new Hub();
            var phone = OnPlot(hub, "R3-P30-T030", "1 - Temporária");
            var info = phone.Tap("Norbebex (btnInformation.png)");
            Assert.Contains("[PlantioInformacaoModal]", info);
            Assert.Contains("Fazenda Três Barras", info);
            Assert.Contains("Clone C03", info);
            phone.Run("back");
            phone.WaitFor("[VariaveisPage]");

            // Two complete trees (20/18 and 22/19) give the table two records.
            AnswerTree(phone);
            phone.Answer("22");
            phone.Answer("19");
            phone.Tap("Resultados");
            var table = phone.WaitFor("Total de registros: 2");
            Assert.Contains("Total de covas: 2", table);
            // The table lists the tree rows, then the headers, then the values in answer order.
            Assert.Contains("F1 A1 Fu1\nF1 A2 Fu1\nDAP\nALTURA\n20\n18\n22\n19", table.Replace("\r", ""));
        }

        [Fact]
        public void PhotosTakenPickedAndDeletedFollowTheirRowsAndTheCounter()
        {
            using var hub = new Hub();
            var phone = OnPlot(hub, "R3-P30-T030", "1 - Temporária");
            var picked = Path.Combine(phone.Folder, "picked.jpg");
            File.WriteAllBytes(picked, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            // The variable is cleared in finally, so it doesn't reach later tests.
            Environment.SetEnvironmentVariable("ZALNOTEC_PICK", picked);
            try
            {
                phone.Tap("Norbebex (btnTakePhotoExclamtion.png)");
                phone.WaitFor("[GaleriaModalFoto]");
                phone.Tap("(add_p.png)");
                // Answering the action sheet with "Tirar foto" adds a photo without leaving the
                // gallery.
                phone.Run("answer Tirar foto");
                phone.Tap("(add_p.png)");
                var gallery = phone.Run("answer Escolher da galeria");
                Assert.Contains("P30T03016030.jpg", gallery);
                // The second photo gets a "_1" suffix because the base name is taken.
                Assert.Contains("P30T03016030_1.jpg", gallery);
                // Both photos are stored as image rows of the plot.
                Assert.Equal(2L, phone.DeviceScalar("SELECT COUNT(*) FROM SPP_IMAGEM WHERE CD_PARCELA = 90300"));

                Assert.Contains("[FotoPage]", phone.Tap("P30T03016030.jpg"));
                phone.Run("back");
                phone.WaitFor("[GaleriaModalFoto]");
                phone.Run("context " + phone.Number("P30T03016030.jpg"));
                phone.Tap("~ Excluir");
                // After a deletion, a picked photo still takes a name that no file has.
                phone.Tap("(add_p.png)");
                Assert.Contains("P30T03016030_2.jpg", phone.Run("answer Escolher da galeria"));
                phone.Run("context " + phone.Number("P30T03016030_2.jpg"));
                phone.Tap("~ Excluir");
                phone.Run("context " + phone.Number("P30T03016030_1.jpg"));
                // Deleting the last photo leaves no ".jpg" on screen and no image rows.
                Assert.DoesNotContain(".jpg", phone.Tap("~ Excluir"));
                Assert.Equal(0L, phone.DeviceScalar("SELECT COUNT(*) FROM SPP_IMAGEM"));
                phone.Run("back");
                // With no photos left, the toolbar icon returns to its exclamation form.
                phone.WaitFor("Norbebex (btnTakePhotoExclamtion.png)");
            }
            finally
            {
                Environment.SetEnvironmentVariable("ZALNOTEC_PICK", null);
            }
        }

        [Fact]
        public void ValidationOfAnObjectiveThatAsksForAPhotoPassesOnlyWithOne()
        {
            using var hub = new Hub();
            var phone = OnPlot(hub, "R3-P30-T030", "1 - Temporária");
            AnswerTree(phone);

            // The objective asks for a photo, so validation fails until one exists.
            Assert.Contains("É obrigatório tirar pelo menos uma foto da parcela", phone.Tap("Validar"));
            phone.Run("yes");
            phone.Tap("Norbebex (btnTakePhotoExclamtion.png)");
            phone.Tap("(add_p.png)");
            phone.Run("answer Tirar foto");
            phone.Run("back");
            // Once a photo exists, the icon drops its exclamation and validation passes.
            phone.WaitFor("Norbebex (btnTakePhoto.png)");
            Assert.Contains("Validação concluída com sucesso", phone.Tap("Validar"));
        }
    }
}
