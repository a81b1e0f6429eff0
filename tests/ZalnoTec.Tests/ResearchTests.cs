/*
 * Each test starts its own Hub, reaches a research plot of order 1040 through OpenPlot, then types
 * answers and checks both the screen text and the device database through DeviceScalar. OpenPlot
 * waits for the plot list and then for the GPS prompt before going on. Each WaitFor holds the next
 * Tap or Answer until the expected screen has appeared, so the order of the calls is the order a
 * user follows.
 */
using Xunit;

namespace ZalnoTec.Tests
{
    /// <summary>
    /// Research plots of order 1040 (R1-P11-T040): plots 101, 102 and 201 are single-tree and are
    /// collected on one screen, one tree a plot; plot 202 is not.
    /// </summary>
    public class ResearchTests
    {
        /// <summary>A phone with order 1040, on the research plot list, opening the plot as a user does without a GPS fix.</summary>
        static Phone OpenPlot(Hub hub, string plot)
        {
            // The helper waits for the label of plot 202 whatever plot is asked for, so the list
            // is known to be loaded before the requested plot is tapped.
            var phone = Phone.WithOrders(hub, "joao", "1234", "1040");
            phone.Tap("R1-P11-T040");
            phone.WaitFor("Parcela: 202");
            phone.Tap("Parcela: " + plot);
            // With no fix the app asks about the missing coordinate, and "yes" goes on without
            // one.
            phone.WaitFor("Coordenada GPS não obtida");
            phone.Run("yes");
            return phone;
        }

        [Fact]
        public void ArrowsMoveBetweenTheSingleTreePlotsAndShowTheirAnswers()
        {
            using var hub = new Hub();
            var phone = OpenPlot(hub, "101");
            // The counter reads "1 / 3" because the three single-tree plots (101, 102, 201) are
            // stepped through as one sequence.
            phone.WaitFor("1 / 3");

            phone.Answer("25");
            phone.Answer("1");
            phone.Answer("18");
            // After the third answer the screen moves on to the second plot, and three rows are
            // stored for tree 1 of measurement 50401.
            phone.WaitFor("2 / 3");
            Assert.Equal(3L, phone.DeviceScalar("SELECT COUNT(*) FROM SPP_RESULTADOS2 WHERE CD_MEDICAO_PARCELA = 50401 AND NUM_ARVORE = 1"));

            // The left arrow goes back to the first plot, and the answer stored there ("25")
            // reappears in the entry.
            phone.Tap("(arrowLeft.png)");
            Assert.Contains("1 / 3", phone.Text);
            Assert.Contains("entry: \"25\"", phone.Text);
            phone.Tap("(arrowRight.png)");
            Assert.Contains("2 / 3", phone.Text);
        }

        [Fact]
        public void LimitsRefuseAndHeightIsAskedAndMandatoryOnlyOnAHealthyTree()
        {
            using var hub = new Hub();
            var phone = OpenPlot(hub, "101");
            phone.WaitFor("1 / 3");

            // 90 is refused outright and "no" only dismisses the message. 70 then passes the
            // allowed limit but raises the recommended-limit warning, which "yes" accepts.
            Assert.Contains("Valor fora dos limites permitidos", phone.Answer("90"));
            phone.Run("no");
            phone.Answer("70");
            phone.WaitFor("Valor fora dos limites recomendados");
            phone.Run("yes");
            // With occurrence 12 on this plot no height is asked, so the counter goes straight to
            // the second plot.
            phone.Answer("12");
            phone.WaitFor("2 / 3");

            phone.Answer("30");
            phone.Answer("1");
            // Occurrence 1 leads to the height field, where an empty answer is refused with the
            // fill-in message.
            phone.WaitFor("tap: ALTURA");
            Assert.Contains("Preencha o campo", phone.Answer(""));
            phone.Run("no");
            phone.Answer("18");
            phone.WaitFor("3 / 3");
            // The occurrence answered on the first plot is stored in CD_OCORRENCIA of item 9500 as
            // the value checked here.
            Assert.Equal(5L, phone.DeviceScalar("SELECT CD_OCORRENCIA FROM SPP_RESULTADOS2 WHERE CD_MEDICAO_PARCELA = 50401 AND CD_ITENS_MEDICAO = 9500"));
        }

        [Fact]
        public void FinalizingFinalizesEachSingleTreePlotWithResultsOnce()
        {
            using var hub = new Hub();
            var phone = OpenPlot(hub, "101");
            foreach (var dap in new[] { "25", "30", "35" })
            {
                // Each pass fills one plot with a DAP and occurrence 12, which skips the height,
                // so three passes end all three plots.
                phone.WaitFor("tap: DAP");
                phone.Answer(dap);
                phone.Answer("12");
            }
            phone.WaitFor("Coleta concluída");
            phone.Run("yes");
            phone.WaitFor("Validação concluída com sucesso");

            // The completion prompt is gone after "yes", so finalizing is not offered a second
            // time.
            Assert.DoesNotContain("Coleta concluída", phone.Text);
            // The three single-tree plots are finalized and counted as 3. Plot 202 (50404) is not
            // among them.
            Assert.Equal("50401,50402,50403", phone.DeviceScalar("SELECT group_concat(CD_MEDICAO_PARCELA) FROM SPP_MEDICOES_PARCELAS WHERE CD_MEDICAO = 5040 AND FLAG_FINALIZADO = 'S'"));
            Assert.Equal(3L, phone.DeviceScalar("SELECT NUM_PARCELAS_REAL FROM SPP_MEDICOES WHERE CD_MEDICAO = 5040"));
        }

        [Fact]
        public void APlotThatIsNotSingleTreeOpensTheVariablesScreenOnThatPlot()
        {
            using var hub = new Hub();
            var phone = OpenPlot(hub, "202");
            // Plot 202 is not single-tree, so it opens the general variables screen instead of the
            // "n / 3" counter.
            phone.WaitFor("4 - Experimental [VariaveisPage]");

            phone.Answer("33");
            // The answer is stored against measurement 50404, the one for plot 202.
            Assert.Equal(50404L, phone.DeviceScalar("SELECT CD_MEDICAO_PARCELA FROM SPP_RESULTADOS2 WHERE VLR_VARIAVEL = 33"));

            // A fixed area with no operation to pick is refused.
            phone.Answer("1");
            phone.Answer("18");
            phone.Tap("Calcular área(6)");
            phone.WaitFor("F - Fixo");
            Assert.Contains("Ocorreu um erro", phone.Tap("button: OK"));
            // After the error, "yes" dismisses it, two backs leave the area screen and then the
            // variables screen, and the last "yes" confirms leaving for the research list.
            phone.Run("yes");
            phone.Run("back");
            phone.WaitFor("[VariaveisPage]");
            phone.Run("back");
            phone.Run("yes");
            // Back on the list, the GIS app gets each plot once.
            phone.WaitFor("[ParcelasPesquisaPage]");
            // The request lists 0 followed by the four plot codes. The closing quote right after
            // 90404 shows the list ends there, with no code repeated.
            Assert.Contains("CD_PARCELA IN (0,90401,90402,90403,90404)\"", SendTests.Printed(phone, "tap " + phone.Number("toolbar: Norbebex"), "StartActivityForResult"));
        }
    }
}
