/*
 * End-to-end tests that start the app on a new device folder against a Hub, download service
 * orders through Phone, and drive the measurement list, its filters, the plot lists and quality
 * mode by screen commands. Assertions read the screen text that Phone returns after each command,
 * or rows read back from the device's SQLite file. Each test builds its own Hub and Phone. The
 * private helpers at the end open a row's context menu, fill the plot edit screen, and find an
 * entry whose number is on the line below its label.
 */
using System;
using System.Globalization;
using System.IO;
using Xunit;

namespace ZalnoTec.Tests
{
    /// <summary>The measurement list, its filters, the plot lists and quality mode, run from the app's start against the hub stand-in.</summary>
    public class PlotTests
    {
        [Fact]
        public void TheListSearchesFromThreeLettersGroupsAndShowsFinishedMeasurements()
        {
            using var hub = new Hub();
            var phone = Phone.WithOrders(hub, "joao", "1234", "1010");
            // The search entry's number is read once and reused, because each command returns the
            // screen with the same numbering.
            int search = phone.Number("search");

            // With two characters the ITA measurement stays listed, but four characters ("T011")
            // drop the R3-P30-T010 stand.
            Assert.Contains("Operação:ITA", phone.Run("type " + search + " T0"));
            Assert.DoesNotContain("R3-P30-T010", phone.Run("type " + search + " T011"));
            // Typing a single space clears the search and brings back the full unfiltered list.
            phone.Run("type " + search + " ");
            // The IFI measurement stays hidden until "Ver todas" is checked.
            Assert.DoesNotContain("Operação:IFI", phone.WaitFor("Operação:ITA"));
            phone.Run("check " + phone.Number("Ver todas"));
            phone.WaitFor("Operação:IFI");
            int grouping = phone.Number("Agrupar por");
            // Each pair is a picker index and the group header that index must produce; index 0
            // comes last, so the list ends on its starting grouping.
            foreach (var (choice, header) in new[] { (1, "-- P31"), (2, "-- R3-P31-T011"), (3, "-- Operação:IFI"), (0, "-- Inventário de parcelas") })
            {
                phone.Run("pick " + grouping + " " + choice);
                phone.WaitFor(header);
            }
        }

        [Fact]
        public void TheStandAndInventoryTypeFiltersKeepTheirMeasurementsUntilCleared()
        {
            using var hub = new Hub();
            var phone = Phone.WithOrders(hub, "joao", "1234", "1010");

            phone.Run("menu");
            phone.Tap("Filtrar talhão");
            phone.Tap("row: R3-P31-T011");
            // After the stand filter, the other stand's rows are gone.
            Assert.DoesNotContain("R3-P30-T010", phone.WaitFor("[ObjetivoPage]"));
            phone.Run("menu");
            phone.Tap("Filtrar operação");
            phone.Tap("row: IPP");
            phone.WaitFor("[ObjetivoPage]");
            // With both filters on, exactly one "row:" is left on the screen.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(phone.Text, "row:"));
            Assert.Contains("R3-P31-T011 | Operação:IPP", phone.Text);

            // Each "X" button clears one filter; both are tapped before the full list comes back.
            phone.Tap("button: X");
            phone.Tap("button: X");
            phone.WaitFor("Operação:ITA");
            Assert.Contains("R3-P30-T010 | Operação:IPP", phone.Text);
        }

        [Fact]
        public void AMeasurementOpensOnItsPlotsItsResearchBlocksOrStraightOnItsStandVariables()
        {
            using var hub = new Hub();
            var phone = Phone.WithOrders(hub, "joao", "1234", "1010");

            // An ITA measurement skips the plot list and opens straight on the stand-level
            // variables.
            phone.Tap("Operação:ITA");
            phone.WaitFor("NIVEL 3 - Talhão [VariaveisPage]");
            phone.Run("back");
            // Leaving the variables screen asks for confirmation; "yes" returns to the list.
            phone.Run("yes");
            phone.WaitFor("[ObjetivoPage]");
            // The IPP measurement of this stand opens on research blocks instead of plots.
            phone.Tap("R3-P31-T011 | Operação:IPP");
            phone.WaitFor("-- Bloco: B2");
            Assert.Contains("[ParcelasPesquisaPage]", phone.Text);
            phone.Run("back");
            phone.WaitFor("[ObjetivoPage]");
            phone.Tap("R3-P30-T010 | Operação:IPP");
            phone.WaitFor("3 - Permanente");
            Assert.Contains("[ParcelasPage]", phone.Text);
        }

        [Fact]
        public void CollectionStartsOnTheTappedPlotAndStoresTheGpsFixInvariantly()
        {
            // A phone in Brazil: the fix is shown and stored with a dot whatever the culture.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            // The culture is restored in finally, so later tests that run on this thread don't
            // inherit pt-BR even when an assertion fails.
            try
            {
                using var hub = new Hub();
                var phone = Phone.WithOrders(hub, "joao", "1234", "1010");
                phone.Tap("R3-P30-T010 | Operação:IPP");
                phone.WaitFor("GPS desligado");

                // With GPS off, tapping plot 2 warns that no fix was obtained, and "yes" goes on
                // without one.
                phone.Tap("2 - Temporária");
                phone.WaitFor("Coordenada GPS não obtida");
                phone.Run("yes");
                phone.WaitFor("2 - Temporária [VariaveisPage]");
                // A "gps" file in the device folder gives the phone the fix "-22.95,-47.1"; the
                // second value later shows as X and the first as Y.
                File.WriteAllText(Path.Combine(phone.Folder, "gps"), "-22.95,-47.1");
                phone.Run("back");
                phone.Run("yes");
                // Back on the plot list the fix shows as a line of its own, with a dot although
                // pt-BR writes decimals with a comma.
                phone.WaitFor("\n-22.95\n");
                phone.Tap("1 - Temporária");
                phone.WaitFor("X: '-47.1' Y: '-22.95'");
                phone.Run("yes");
                phone.WaitFor("1 - Temporária [VariaveisPage]");
                // SQLite's || joins the two columns as text, so the stored values must already use
                // a dot.
                Assert.Equal("-47.1 -22.95", phone.DeviceScalar("SELECT COORD_X || ' ' || COORD_Y FROM SPP_MEDICOES_PARCELAS WHERE CD_MEDICAO_PARCELA = 50100"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void PlotsAreAddedEditedRemovedRestoredAndReopened()
        {
            using var hub = new Hub();
            var phone = Phone.WithOrders(hub, "joao", "1234", "1010");
            // A plot in degrees, minutes and seconds, with no GPS fix, asks for every field.
            phone.Run("check " + phone.Number("Ver todas"));
            phone.Tap("Operação:IFI");
            phone.WaitFor("47° 06' 36\".7200 W");
            Context(phone, "1 - Temporária", "Editar parcela");
            // Saving the plot with its coordinates empty is refused.
            phone.Tap("button: Salvar Coordenada");
            phone.WaitFor("É necessário preencher todos os campos");
            phone.Run("yes");
            // Degrees that are not a whole number are reported, and the plot is not saved.
            int first = phone.Number("entry (00°)");
            var parts = new[] { "47.5", "6", "36.72", "W", "22", "57", "37.08", "S" };
            for (int i = 0; i < parts.Length; i++)
                phone.Run("type " + (first + i) + " " + parts[i]);
            phone.Tap("button: Salvar Coordenada");
            // The degrees value 47.5 is not a whole number, so formatting fails and the screen
            // stays on EdicaoParcela.
            phone.WaitFor("Erro ao formatar as coordenadas.");
            phone.Run("yes");
            Assert.Contains("[EdicaoParcela]", phone.Text);
            phone.Run("back");
            // Two backs leave the edit screen and the plot list.
            phone.Run("back");
            phone.WaitFor("[ObjetivoPage]");

            phone.Tap("R3-P30-T010 | Operação:IPP");
            phone.WaitFor("3 - Permanente");

            phone.Tap("button: +");
            phone.WaitFor("Inserir nova parcela");
            // A new plot needs a reason, and it is listed as plot 4.
            Edit(phone, "-47.2", "-22.8", "Parcela extra", "Inserir nova parcela");
            phone.WaitFor("4 - Temporária");

            Context(phone, "3 - Permanente", "Remover");
            // Plot 3 is permanent, and its removal is refused.
            phone.WaitFor("Parcelas de remedição não podem ser removidas");
            phone.Run("yes");
            Context(phone, "1 - Temporária", "Remover");
            // The first tap on Remover, with the reason still empty, only asks for it; the second
            // tap removes after the reason is typed.
            phone.Tap("button: Remover");
            phone.WaitFor("Informe o motivo");
            phone.Run("yes");
            phone.Run("type " + phone.Number("editor") + " Parcela inacessível");
            phone.Tap("button: Remover");
            phone.Run("yes");
            Assert.DoesNotContain("1 - Temporária", phone.WaitFor("[ParcelasPage]"));

            // The single "check" box toggles whether removed plots are listed, so plot 1 can be
            // reached for editing.
            phone.Run("check " + phone.Number("check"));
            Context(phone, "1 - Temporária", "Editar parcela");
            phone.Run("check " + phone.Number("check"));
            // Editing without a reason saves the new coordinates of the removed plot.
            Edit(phone, "-47.3", "-22.7", null, "Salvar Coordenada");
            phone.WaitFor("-47.3");
            // Editing marks the plot's stored action flag as "E" and writes no results.
            Assert.Equal("E", phone.DeviceScalar("SELECT FLAG_ACAO_PARCELA FROM SPP_MEDICOES_PARCELAS WHERE CD_MEDICAO_PARCELA = 50100"));
            Assert.Equal(0L, phone.DeviceScalar("SELECT COUNT(*) FROM SPP_RESULTADOS2"));

            // "Ativar" opens plot 2 straight on its variables screen.
            Context(phone, "2 - Temporária", "Ativar");
            phone.WaitFor("2 - Temporária [VariaveisPage]");
            // The join reads the parent measurement of plot 2's row: it is still not finished and
            // counts no real plots.
            Assert.Equal("N 0", phone.DeviceScalar("SELECT FLAG_FINALIZADO || ' ' || NUM_PARCELAS_REAL FROM SPP_MEDICOES_PARCELAS p JOIN SPP_MEDICOES m ON m.CD_MEDICAO = p.CD_MEDICAO WHERE CD_MEDICAO_PARCELA = 50101"));
        }

        [Fact]
        public void OnlyUsersAllowedToAddAndRemovePlotsAreOfferedIt()
        {
            using var hub = new Hub();
            var phone = Phone.WithOrders(hub, "maria", "abcd", "1010");
            phone.Tap("R3-P30-T010 | Operação:IPP");
            phone.WaitFor("3 - Permanente");

            // "context" returns the menu as screen text, so one string is enough to check every
            // option that this user is offered or denied.
            var screen = phone.Run("context " + phone.Number("1 - Temporária"));
            Assert.Contains("Editar parcela", screen);
            Assert.DoesNotContain("Remover", screen);
            Assert.DoesNotContain("button: +", screen);
            Assert.DoesNotContain("Exibir parcelas removidas", screen);
        }

        [Fact]
        public void QualityModeCreatesPlotsAndMeasurementsByHand()
        {
            using var hub = new Hub();
            // The quality phone downloads order 1011 in quality mode.
            var phone = QualityPhone(hub, "1011");
            phone.Tap("R3-P31-T012");
            phone.Tap("button: +");
            phone.WaitFor("[NovaParcelaPage]");
            // Saving an empty new-plot form asks for every field.
            phone.Tap("Salvar parcela");
            phone.WaitFor("Preencha todos os campos");
            phone.Run("yes");
            // The closing ")" in two of the labels is part of the text matched after "entry (", so
            // each entry is found by its own label.
            foreach (var (field, text) in new[] { ("Número da parcela", "1"), ("Coordenada X)", "-47.13"), ("Coordenada Y)", "-22.98") })
                phone.Run("type " + phone.Number("entry (" + field) + " " + text);
            phone.Tap("Salvar parcela");
            // Plot number 1 is refused as a duplicate, and number 2 is accepted.
            phone.WaitFor("Parcela duplicada");
            phone.Run("yes");
            phone.Run("type " + phone.Number("entry (Número da parcela") + " 2");
            phone.Tap("Salvar parcela");
            phone.WaitFor("Área: 0");
            phone.Tap("Área: 0");
            phone.WaitFor("Coordenada GPS não obtida");
            phone.Run("yes");
            // The double space appears because the hand-made plot has an empty type after its
            // number.
            phone.WaitFor("2 -  [VariaveisPage]");
            phone.Run("back");
            phone.Run("yes");
            phone.Run("back");
            // The measurement now expects 2 plots.
            phone.WaitFor("R3-P31-T012 | Operação:AUP | Qtd. prev.: 2");

            phone.Tap("button: +");
            // Each picker's entry is on the line after its label, so Line finds it, and index 0
            // picks its first choice.
            foreach (var picker in new[] { "Processo:", "Fornecedor:", "Selecione a operação:", "Selecione o modelo" })
                phone.Run("pick " + Line(phone, picker) + " 0");
            phone.Tap("Buscar fazenda");
            phone.Tap("row: R3-P31-T013");
            phone.WaitFor("picker: R3-P31-T013");
            phone.Tap("Salvar medição");
            // A hand-made measurement is listed under the QUALIDADE group and opens on its own
            // plot list.
            phone.WaitFor("-- QUALIDADE");
            phone.Tap("R3-P31-T013 | Operação:AUP");
            phone.WaitFor("R3-P31-T013 [ParcelasPage]");
        }

        [Fact]
        public void InQualityModeTheStandFilterListsStands()
        {
            using var hub = new Hub();
            // Order 1003 is downloaded with 1011, so the filter can pick a stand that belongs to
            // 1003.
            var phone = QualityPhone(hub, "1003", "1011");

            phone.Run("menu");
            phone.Tap("Filtrar talhão");
            phone.Tap("row: R1-P10-T001");
            // After filtering, the 1011 stand is gone, and the filter's clear button is shown.
            Assert.DoesNotContain("R3-P31-T012", phone.WaitFor("button: X"));
        }

        /// <summary>A phone in quality mode (the configuration screen keeps its mode choice hidden, so the mode is set in the device's preferences before the first start), with the quality orders downloaded.</summary>
        static Phone QualityPhone(Hub hub, params string[] orders)
        {
            // The folder follows the same naming as Phone's default folder, but it is created here
            // so that preferences exist before the app first runs.
            var folder = Path.Combine(Path.GetTempPath(), "zalnotec-phone-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "shared_prefs"));
            File.WriteAllText(Path.Combine(folder, "shared_prefs", "Constantes.SERVER_URL.xml"), "<map><string name=\"MODO\">Qualidade</string></map>");
            // Passing the folder to Phone starts the app on it, which then reads the quality mode
            // from the prepared preferences.
            return Phone.Configured(hub, new Phone(folder)).LoggedInWithOrders("joao", "1234", orders);
        }

        static void Context(Phone phone, string row, string action)
        {
            // "context n" opens the row's menu, whose entries are shown with a "~ " prefix.
            phone.Run("context " + phone.Number(row));
            phone.Tap("~ " + action);
        }

        /// <summary>Types the coordinates (and the reason, when given) on EdicaoParcela and saves.</summary>
        static void Edit(Phone phone, string x, string y, string reason, string button)
        {
            phone.Run("type " + Line(phone, "Coordenada X:") + " " + x);
            phone.Run("type " + Line(phone, "Coordenada Y:") + " " + y);
            if (reason != null) phone.Run("type " + phone.Number("editor") + " " + reason);
            phone.Tap("button: " + button);
        }

        /// <summary>The number of the first numbered line after the line that shows the text.</summary>
        static int Line(Phone phone, string text)
        {
            // The text, the rest of its line, a newline, and then "[n]" opening the next line; so
            // "Coordenada X:\n[12] entry" gives 12.
            var match = System.Text.RegularExpressions.Regex.Match(phone.Text, System.Text.RegularExpressions.Regex.Escape(text) + @"[^\n]*\n\[(\d+)\]");
            Assert.True(match.Success, "the screen shows no \"" + text + "\":\n" + phone.Text);
            return int.Parse(match.Groups[1].Value);
        }
    }
}
