using System;
using System.Collections.Generic;
using System.Linq;
using ZalnoTec.Model;
using Xamarin.Forms;

namespace ZalnoTec.Pages
{
    public partial class ArvoresInformacaoModal
    {
        /// <summary>
        /// Builds the tree table of the current plot from its level-1 results: one row per
        /// row/tree/stem (section when cubing), one column per measured item. Returns the ID
        /// column (placed under the ID header), the data grid, the sum and count of each variable
        /// item and the number of rows.
        /// </summary>
        private Tuple<View, View, Dictionary<int, valuesGrid>, int> carregaGrid()
        {
            var resultados = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_NIVEL == 1 &&
                a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO &&
                a.CD_PARCELA == App.Respondendo.PARCELA.CD_PARCELA &&
                a.CD_MEDICAO_PARCELA == App.Respondendo.PARCELA.CD_MEDICAO_PARCELA)
                .OrderBy(a => a.NUM_FILA).ThenBy(a => a.NUM_ARVORE).ThenBy(a => a.NUM_FUSTE).ThenBy(a => a.NUM_SECAO).ToList();
            var itens = resultados.GroupBy(a => a.CD_ITENS_MEDICAO).ToList();

            Grid ids = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            Grid dados = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            var valores = new Dictionary<int, valuesGrid>();

            coluna = 0;
            foreach (var item in itens)
            {
                dados.Children.Add(CriaColuna(item.First().NOMEITEMMEDICAO), coluna++, 0);
            }

            linha = 0;
            foreach (var arvore in resultados.GroupBy(a => a.GRUPO))
            {
                linha++;
                ids.Children.Add(criaLinha(arvore.Key, linha, 0), 0, linha - 1);
                coluna = 0;
                foreach (var item in itens)
                {
                    key = item.Key;
                    var resultado = arvore.FirstOrDefault(a => a.CD_ITENS_MEDICAO == key);
                    valorCampo = resultado == null ? "" : resultado.nome_variavel;
                    dados.Children.Add(criaLinha(valorCampo, linha, resultado == null ? 0 : resultado.CD_OCORRENCIA), coluna++, linha);

                    if (resultado != null && resultado.FLAG_ORIGEM_ITEM_MEDICAO == FLAG_ORIGEM_ITEM_MEDICAO_VALUES.variavel)
                    {
                        valores.TryGetValue(key, out valuesGrid soma);
                        soma.total += resultado.VLR_VARIAVEL;
                        soma.divisor++;
                        valores[key] = soma;
                    }
                }
            }

            Grid.SetRow(ids, 1);
            return Tuple.Create<View, View, Dictionary<int, valuesGrid>, int>(ids, dados, valores, linha);
        }
    }
}
