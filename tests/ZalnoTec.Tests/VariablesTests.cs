/*
 * The tests drive the variables screen of plots from orders 1020 and 1021, which OpenPlot
 * downloads before opening a plot. Position reads the row, tree and stem or section from the
 * screen text, and Stored reads one result column by item and tree. AnswerHeight returns to a tree
 * through the results list to fill its height. Checks compare the summary rows ("F1 A1 Fu1 | …")
 * on screen with the SPP_RESULTADOS2 rows on the device.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace ZalnoTec.Tests
{
    /// <summary>
    /// The variables screen of a plot, its results list, validation, finalizing and cubing, on
    /// orders 1020 (stands T020 and T021) and 1021 (cubing of T022).
    /// </summary>
    public class VariablesTests
    {
        /// <summary>Downloads orders 1020 and 1021 and opens the plot of the stand on the variables screen.</summary>
        static Phone OpenPlot(Hub hub, string stand, string plot)
        {
            return Phone.WithOrders(hub, "joao", "1234", "1020", "1021").OpenPlot(stand, plot);
        }

        /// <summary>The row, tree and stem (or section) the screen shows, e.g. "1 2 1".</summary>
        static string Position(Phone phone)
        {
            // The row part is optional because cubing screens show no "Fila". There the empty
            // first group leaves a leading space that Trim removes: Árvore 1 and Seção 2 give "1
            // 2". With no match the result is "".
            var m = Regex.Match(phone.Text, @"(?:Fila\n(\d+)\n)?Árvore\n(\d+)\n(?:Fuste|Seção)\n(\d+)");
            return (m.Groups[1].Value + " " + m.Groups[2].Value + " " + m.Groups[3].Value).Trim();
        }

        static object Stored(Phone phone, string column, int item, int tree = 1) =>
            phone.DeviceScalar($"SELECT {column} FROM SPP_RESULTADOS2 WHERE CD_ITENS_MEDICAO = @p0 AND NUM_ARVORE = @p1", item, tree);

        /// <summary>Goes back to the tree through the results list and answers its height.</summary>
        static void AnswerHeight(Phone phone, string row, string height)
        {
            // Tapping the row reopens the tree, and the three Próximo taps move on to the height
            // field, which WaitFor confirms before answering.
            phone.Tap(row);
            phone.Tap("Próximo");
            phone.Tap("Próximo");
            phone.Tap("Próximo");
            phone.WaitFor("tap: ALTURA");
            phone.Answer(height);
        }

        [Fact]
        public void AnswersOfEachKindAreStoredAndListed()
        {
            using var hub = new Hub();
            var phone = OpenPlot(hub, "R3-P30-T020", "1 - Temporária");

            // The first answer is stored as item 9301. The quality button and the picker choice
            // fill items 9302 and 9303 with their values and attribute groups.
            phone.Answer("12");
            phone.Tap("12-Quebrada");
            phone.Run("pick " + phone.Number("picker:") + " 1");
            phone.Tap("Próximo");
            // 3 is refused as outside the allowed limits and the message is dismissed. 45 only
            // breaks the recommended limits and is accepted.
            phone.Answer("3");
            phone.WaitFor("Valor fora dos limites permitidos.");
            phone.Run("yes");
            phone.Answer("45");
            phone.WaitFor("Valor fora dos limites recomendados. Deseja continuar?");
            phone.Run("yes");
            phone.WaitFor("tap: ALTURA");
            // Próximo on an empty height is refused. Going back shows the DAP still holds 45, and
            // moving forward again raises a prompt that "yes" accepts.
            phone.Tap("Próximo");
            phone.WaitFor("Preencha o campo antes de continuar.");
            phone.Run("yes");
            phone.Tap("Anterior");
            Assert.Contains("entry: \"45\"", phone.WaitFor("tap: DAP"));
            phone.Tap("Próximo");
            phone.Run("yes");
            phone.WaitFor("tap: ALTURA");
            phone.Answer("20");

            // Once the height is in, the summary row for tree 1 lists every answer, and the screen
            // has moved on to tree 2.
            phone.WaitFor("F1 A1 Fu1 | | QUA:  12 | SAN:  21 | DAP:  45 | ALT:  20 |");
            Assert.Equal("1 2 1", Position(phone));
            Assert.Equal(12.0, Stored(phone, "VLR_VARIAVEL", 9301));
            Assert.Equal("12 202", phone.DeviceScalar("SELECT CAST(VLR_VARIAVEL AS INTEGER) || ' ' || CD_GRUPO_ATRIBUTO FROM SPP_RESULTADOS2 WHERE CD_ITENS_MEDICAO = 9302"));
            Assert.Equal("21 211", phone.DeviceScalar("SELECT CAST(VLR_VARIAVEL AS INTEGER) || ' ' || CD_GRUPO_ATRIBUTO FROM SPP_RESULTADOS2 WHERE CD_ITENS_MEDICAO = 9303"));
            Assert.Equal(5L, Stored(phone, "CD_OCORRENCIA", 9304));
            Assert.Equal(20.0, Stored(phone, "VLR_VARIAVEL", 9305));
            // Item 9300 receives no row from these answers.
            Assert.Equal(0L, phone.DeviceScalar("SELECT COUNT(*) FROM SPP_RESULTADOS2 WHERE CD_ITENS_MEDICAO = 9300"));

            // On plot 2, a pressed button that differs from the previous class is noted and stored,
            // and a minus sign in the list entry matches no item.
            phone.Tap("<- (bar)");
            phone.WaitFor("[ParcelasPage]");
            phone.Tap("2 - Permanente");
            phone.WaitFor("Deseja continuar sem a coordenada");
            phone.Run("yes");
            phone.WaitFor("[VariaveisPage]");
            phone.Answer("12");
            phone.Tap("12-Quebrada");
            // Because the class differs from the previous measurement, the app asks for
            // confirmation, and the chosen group 202 is still stored for plot 90201.
            phone.WaitFor("diferente do valor da medição anterior");
            phone.Run("yes");
            phone.WaitFor("tap: SANIDADE");
            Assert.Equal(202L, phone.DeviceScalar("SELECT CD_GRUPO_ATRIBUTO FROM SPP_RESULTADOS2 WHERE CD_ITENS_MEDICAO = 9302 AND CD_PARCELA = 90201"));
            // Typing a minus sign leaves the picker with no matching item selected.
            Assert.Contains("picker: - {", phone.Run("type " + phone.Number("entry:") + " -"));
        }

        [Fact]
        public void ArrowsAndHardwareKeysMoveBetweenRowsTreesAndStems()
        {
            using var hub = new Hub();
            var phone = OpenPlot(hub, "R3-P30-T020", "1 - Temporária");
            phone.Answer("12");

            // The right and left arrows and D-pad keys change the tree, while the top and down
            // arrows change the row. For example, from 1 2 1, the top arrow gives 2 1 1.
            phone.Tap("arrowRight.png");
            Assert.Equal("1 2 1", Position(phone));
            phone.Run("key DpadRight");
            Assert.Equal("1 3 1", Position(phone));
            phone.Run("key DpadLeft");
            Assert.Equal("1 2 1", Position(phone));
            phone.Tap("arrowTop.png");
            Assert.Equal("2 1 1", Position(phone));
            phone.Run("key DpadDown");
            Assert.Equal("1 1 1", Position(phone));
            phone.Run("key DpadUp");
            Assert.Equal("2 1 1", Position(phone));
            phone.Tap("arrowDown.png");
            phone.Tap("arrowLeft.png");
            Assert.Equal("1 1 1", Position(phone));

            // A forked stem asks the tree's items again for its second stem.
            phone.Tap("11-Bifurcada");
            phone.Tap("Próximo");
            phone.Answer("22");
            phone.WaitFor("tap: QUALIDADE");
            // The answer 22 completes the first stem, and the screen asks the quality again at
            // stem 2 of tree 1.
            Assert.Equal("1 1 2", Position(phone));
        }

        [Fact]
        public void ResultsListGoesBackToARowAddsAndRemovesTreesAndShowsTheDominants()
        {
            using var hub = new Hub();
            var phone = OpenPlot(hub, "R3-P30-T020", "1 - Temporária");
            phone.Answer("12");
            // Each pass fills one tree: quality, DAP, then height 18.
            foreach (var (quality, dap) in new[] { ("10-Normal", "25"), ("12-Quebrada", "30"), ("10-Normal", "35") })
            {
                phone.Tap(quality);
                phone.Tap("Próximo");
                phone.Answer(dap);
                phone.WaitFor("tap: ALTURA");
                phone.Answer("18");
            }
            phone.WaitFor("F1 A3 Fu1");

            // Tapping a summary row returns the screen to that tree.
            phone.Tap("F1 A2 Fu1");
            Assert.Equal("1 2 1", Position(phone));

            phone.Run("context " + phone.Number("F1 A2 Fu1"));
            // Adicionar on tree 2 appends tree 4 while the screen stays on tree 2. Item 9304 then
            // has rows for trees 1, 3 and 4.
            phone.Tap("Adicionar");
            phone.WaitFor("F1 A4 Fu1");
            Assert.Equal("1 2 1", Position(phone));
            Assert.Equal("1 3 4", phone.DeviceScalar("SELECT group_concat(NUM_ARVORE, ' ') FROM SPP_RESULTADOS2 WHERE CD_ITENS_MEDICAO = 9304"));

            phone.Run("context " + phone.Number("F1 A1 Fu1"));
            // Removing tree 1 leaves no A4 row. A2 shows the broken tree's values, 9304 rows
            // remain for trees 2 and 3, and item 9301 keeps its value 12.
            phone.Tap("Remover");
            phone.WaitFor("[VariaveisPage]");
            Assert.DoesNotContain("F1 A4 Fu1", phone.WaitFor("F1 A2 Fu1 | | QUA:  12 | SAN:  20 | DAP:  30"));
            Assert.Equal("2 3", phone.DeviceScalar("SELECT group_concat(NUM_ARVORE, ' ') FROM SPP_RESULTADOS2 WHERE CD_ITENS_MEDICAO = 9304"));
            Assert.Equal(12.0, phone.DeviceScalar("SELECT VLR_VARIAVEL FROM SPP_RESULTADOS2 WHERE CD_ITENS_MEDICAO = 9301"));

            // The two dominant trees are the normal ones (one per 200 m² of the 400 m² plot).
            phone.Tap("Ver dominantes(2)");
            var dominants = phone.WaitFor("Ver todas");
            // The dominant list leaves out the broken tree and shows the normal one with DAP 35,
            // and "Ver todas" brings the full list back.
            Assert.DoesNotContain("QUA:  12", dominants);
            Assert.Contains("DAP:  35", dominants);
            phone.Tap("Ver todas");
            phone.WaitFor("QUA:  12");

            // The toggle hides the arrow controls and brings them back.
            phone.Tap("Desabilitar/habilitar controles");
            Assert.DoesNotContain("arrowRight.png", phone.Text);
            phone.Tap("Desabilitar/habilitar controles");
            Assert.Contains("arrowRight.png", phone.Text);
        }

        [Fact]
        public void ValidationRulesGiveTheirMessagesAndAPlotIsCountedOnceWhenFinalized()
        {
            using var hub = new Hub();
            var phone = OpenPlot(hub, "R3-P30-T020", "1 - Temporária");
            phone.Answer("12");
            phone.Tap("10-Normal");
            phone.Tap("Próximo");
            phone.Answer("25");
            phone.WaitFor("tap: ALTURA");
            // Próximo leaves the height of this dominant tree empty, which is what validation
            // reports.
            phone.Tap("Próximo");

            // The normal tree is dominant and has no height; validating again says so again.
            for (int i = 0; i < 2; i++)
            {
                phone.Tap("Validar");
                phone.WaitFor("Existem árvores dominantes sem medição. ALTURA");
                phone.Run("yes");
            }
            phone.Tap("12-Quebrada");
            phone.Tap("Próximo");
            phone.Answer("30");
            phone.WaitFor("tap: ALTURA");
            // The second tree is broken. The D-pad skips its height, and AnswerHeight then fills
            // the height of the first tree.
            phone.Run("key DpadRight");
            AnswerHeight(phone, "F1 A1 Fu1", "18");

            // The broken tree has no height: the fixed intensity is not reached.
            phone.Tap("Validar");
            phone.WaitFor("A intensidade amostral fixa não foi atingida para a variável ALTURA");
            phone.Run("yes");
            // Filling the broken tree's height too lets Finalizar pass validation.
            AnswerHeight(phone, "F1 A2 Fu1", "20");

            phone.Tap("Finalizar");
            phone.WaitFor("Validação concluída com sucesso.");
            phone.Run("yes");
            phone.WaitFor("[ParcelasPage]");
            // Finalizing marks every result finalized with operation 220, flags plot 50200, and
            // counts one real plot.
            Assert.Equal(0L, phone.DeviceScalar("SELECT COUNT(*) FROM SPP_RESULTADOS2 WHERE FINALIZADO <> 1 OR CD_OPERACAO <> 220"));
            Assert.Equal("S", phone.DeviceScalar("SELECT FLAG_FINALIZADO FROM SPP_MEDICOES_PARCELAS WHERE CD_MEDICAO_PARCELA = 50200"));
            Assert.Equal(1L, phone.DeviceScalar("SELECT NUM_PARCELAS_REAL FROM SPP_MEDICOES WHERE CD_MEDICAO = 5020"));

            phone.Run("context " + phone.Number("1 - Temporária"));
            // Reactivating and finalizing the same plot again leaves the count at 1.
            phone.Tap("Ativar");
            phone.WaitFor("[VariaveisPage]");
            phone.Tap("Finalizar");
            phone.WaitFor("Validação concluída com sucesso.");
            phone.Run("yes");
            phone.WaitFor("[ParcelasPage]");
            Assert.Equal(1L, phone.DeviceScalar("SELECT NUM_PARCELAS_REAL FROM SPP_MEDICOES WHERE CD_MEDICAO = 5020"));
        }

        [Fact]
        public void NeuralNetworkViewLeavesOutTheBrokenTree()
        {
            using var hub = new Hub();
            var phone = OpenPlot(hub, "R3-P30-T021", "1 - Temporária");
            // Only normal trees get a height answer (20). The broken first tree gets a DAP only.
            foreach (var (quality, dap) in new[] { ("12-Quebrada", "20"), ("10-Normal", "25"), ("10-Normal", "30"), ("10-Normal", "35"), ("10-Normal", "40") })
            {
                phone.Tap(quality);
                phone.Answer(dap);
                if (quality == "10-Normal") phone.Answer("20");
            }
            phone.WaitFor("F1 A5 Fu1");

            phone.Tap("Rede neural");
            var neural = phone.WaitFor("Ver todas");
            Assert.DoesNotContain("F1 A1 Fu1", neural);
            // The neural network view lists four rows, the normal trees, and not A1.
            Assert.Equal(4, Regex.Matches(neural, "row: F1 A").Count);

            // Off the dominant list, the next tree is the first dominant one.
            phone.Tap("arrowTop.png");
            phone.Tap("arrowRight.png");
            Assert.Equal("1 2 1", Position(phone));
        }

        [Fact]
        public void CubingSuggestsSectionHeightsRequiresTheTotalHeightAndStoresSectionsInOrder()
        {
            using var hub = new Hub();
            var phone = OpenPlot(hub, "R3-P30-T022", "1 - Cubagem");
            // DAP 25 is answered, an empty total height is refused, and 20 is then given.
            phone.Answer("25");
            phone.Tap("Próximo");
            phone.WaitFor("Preencha o campo antes de continuar.");
            phone.Run("yes");
            phone.Answer("20");
            foreach (var (height, diameter) in new[] { ("1", "22"), ("10", "15"), ("20", "5") })
            {
                // Each section's height entry is pre-filled with a suggested value (1, 10, 20),
                // which Próximo accepts before the diameter is answered.
                Assert.Contains("entry: \"" + height + "\"", phone.WaitFor("tap: HSEC"));
                phone.Tap("Próximo");
                if (height == "10")
                {
                    // A diameter above the one below is refused: it stays in the entry, unstored.
                    phone.Answer("30");
                    phone.WaitFor("O diâmetro não pode ser maior que o da seção anterior.");
                    phone.Run("yes");
                    Assert.Contains("entry: \"30\"", phone.Text);
                    Assert.Equal(0L, phone.DeviceScalar("SELECT COUNT(*) FROM SPP_RESULTADOS2 WHERE NUM_SECAO = 2 AND CD_ITENS_MEDICAO = 9313"));
                }
                phone.Answer(diameter);
            }
            phone.WaitFor("tap: DAP");
            // After the last section the screen moves on to the DAP of tree 2.
            Assert.Equal("1 2 1", Position(phone));

            phone.Run("context " + phone.Number("F1 A1 S2"));
            // Adicionar on section 2 inserts a new section 2 and shifts the old sections 2 and 3
            // to 3 and 4. Position reads "1 2" because cubing shows no row.
            phone.Tap("Adicionar");
            phone.WaitFor("F1 A1 S4");
            Assert.Equal("1 2", Position(phone));
            phone.Answer("5");
            phone.Answer("18");
            phone.WaitFor("F1 A1 S2 | 5  18");
            Assert.Contains("F1 A1 S3 | 10  15", phone.Text);
            Assert.Contains("F1 A1 S4 | 20  5", phone.Text);
            // The inner sort puts item 9312 (height) before 9313 (diameter) within each section.
            // For example, section 2 reads "2 5 18", the inserted height 5 and diameter 18.
            Assert.Equal("1 1 22 2 5 18 3 10 15 4 20 5", phone.DeviceScalar(
                "SELECT group_concat(s, ' ') FROM (SELECT NUM_SECAO || ' ' || group_concat(CAST(VLR_VARIAVEL AS INTEGER), ' ') s FROM " +
                "(SELECT * FROM SPP_RESULTADOS2 WHERE CD_ITENS_MEDICAO IN (9312, 9313) ORDER BY NUM_SECAO, CD_ITENS_MEDICAO) GROUP BY NUM_SECAO ORDER BY NUM_SECAO)"));
        }
    }
}
