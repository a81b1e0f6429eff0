/*
 * Computes the totalizer values of one measurement installment. totalizar clears the shared static
 * list and collects the distinct measurement items that have result rows for the installment. It
 * orders those items so that items whose totalizers reference another item's totalizers come
 * later, then runs each item's totalizer definitions in calculation order. Each definition turns
 * the item's rows into a list of numbers, applies an aggregate function, and combines the result
 * with an earlier totalizer and a constant through operator strings. The value is rounded and
 * appended to the shared list, where later definitions look it up; that same list is what
 * totalizar returns.
 */
using ZalnoTec.Model;
using ZalnoTec.Resx;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalnoTec.BO
{
    static class CalcItemMedicaoTotalizadorBO
    {
        private const string OPERADOR_MULTIPLICACAO = "*";
        private const string OPERADOR_DIVISAO = "/";
        private const string OPERADOR_SOMA = "+";
        private const string OPERADOR_SUBTRACAO = "-";
        private const string OPERADOR_EXPONENCIAL = "^";

        private const string COUNT= "COUNT";
        private const string MIN = "MIN";
        private const string MAX = "MAX";
        private const string AVG = "AVG";
        private const string SUM = "SUM";
        private const string VARIANCE = "VARIANCE";
        private const string DESVIO_PADRAO = "STDDEV";
        private const string STDDEV_AVG = "STDDEV_AVG";

        private const string ORIGEM_MEDICAO_GRUPO = "G";
        
        /// <summary>
        /// Shared accumulator that setTotalizador appends to and calcItemMedicao searches.
        /// totalizar returns this same instance, so the next totalizar or Clear call empties a list
        /// a caller may still hold.
        /// </summary>
        private static List<TotalizadorMedicaoModel> totalizadores = new List<TotalizadorMedicaoModel>();
        public static List<TotalizadorMedicaoModel> totalizar(int CD_MEDICAO_PARCELA)
        {
            // Clearing first stops Find from matching totalizers left over from a previous
            // installment and stops them from being returned again.
            Clear();

            // The results table can hold several rows per item, so Distinct keeps one entry per
            // item.
            List<int> listaItensMedicao = App.Database.Get<SPP_RESULTADOS2>()
                .Where(a => a.CD_MEDICAO_PARCELA == CD_MEDICAO_PARCELA)
                .Select(i => i.CD_ITENS_MEDICAO).Distinct().ToList();

            ordenarPorDependencia(listaItensMedicao).ForEach(cdItemMedica =>
            {
                calcItemMedicao(CD_MEDICAO_PARCELA, cdItemMedica);
            });

            return totalizadores;
        }

        /// <summary>
        /// Repeatedly takes the first pending item whose totalizers reference no totalizer owned by
        /// another still-pending item. Example: item 1 references a totalizer of item 2, so for
        /// [1,2] the result is [2,1]. If every pending item is blocked, as in a cycle, the first
        /// pending item is taken, so the loop always ends.
        /// </summary>
        private static List<int> ordenarPorDependencia(List<int> itens)
        {
            List<SPP_ITENS_MED_TOTALIZADOR> defs = App.Database.Get<SPP_ITENS_MED_TOTALIZADOR>().Where(a => itens.Contains(a.CD_ITENS_MEDICAO)).ToList();
            List<int> pendentes = new List<int>(itens);
            List<int> ordenados = new List<int>();
            while (pendentes.Count > 0)
            {
                // An item with no definitions passes, because All is true on an empty sequence. A
                // reference of 0 blocks nothing unless some totalizer itself has code 0.
                int idx = pendentes.FindIndex(i => defs.Where(d => d.CD_ITENS_MEDICAO == i).All(d => !defs.Any(o => o.CD_ITEM_MED_TOTALIZADOR == d.CD_ITEM_MED_TOTALIZADOR_CALC && o.CD_ITENS_MEDICAO != i && pendentes.Contains(o.CD_ITENS_MEDICAO))));
                if (idx < 0) idx = 0;
                ordenados.Add(pendentes[idx]);
                pendentes.RemoveAt(idx);
            }
            return ordenados;
        }

        /// <summary>
        /// Sorting by VLR_ORDEM_CALCULO lets a definition reference an earlier totalizer of the
        /// same item.
        /// </summary>
        private static void calcItemMedicao(int CD_MEDICAO_PARCELA, int CD_ITEM_MEDICAO)
        {
            App.Database.Get<SPP_ITENS_MED_TOTALIZADOR>()
                .Where(a => a.CD_ITENS_MEDICAO == CD_ITEM_MEDICAO)
                .OrderBy(r => r.VLR_ORDEM_CALCULO)
                .ToList()
                .ForEach(itemTotalizador =>
                {
                    // Only the first result row's flag decides whether the whole item is read as
                    // group grades or as variable values.
                    SPP_RESULTADOS2 itemMedicao = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_MEDICAO_PARCELA == CD_MEDICAO_PARCELA && a.CD_ITENS_MEDICAO == itemTotalizador.CD_ITENS_MEDICAO).FirstOrDefault();

                    List<double> valuesCalcList;

                    if (itemMedicao.FLAG_ORIGEM_ITEM_MEDICAO == ORIGEM_MEDICAO_GRUPO)
                    {
                        valuesCalcList = getCalcTipoGrupo(CD_MEDICAO_PARCELA, itemMedicao);
                    }
                    else
                    {
                        valuesCalcList = getCalcTipoVariavel(CD_MEDICAO_PARCELA, itemMedicao);
                    }

                    // The field is a non-nullable int, so 0 is what marks "no referenced
                    // totalizer". totalizadorCalc then stays 0, and calcByOperadorString ignores a
                    // 0 operand.
                    int? cdTotalizadorAgregado = itemTotalizador.CD_ITEM_MED_TOTALIZADOR_CALC;
                    double totalizadorCalc = 0.0;

                    // An aggregated totalizer must come earlier in the calculation order, or in an
                    // item that totalizar orders first; if absent, Find returns null and reading
                    // valor throws.
                    if (cdTotalizadorAgregado != null && cdTotalizadorAgregado != 0)
                    {
                        totalizadorCalc = totalizadores.Find(t => cdTotalizadorAgregado == t.cdItemMedTotalizador).valor;
                    }

                    // An unknown function name only raises an alert and adds no entry, so a later
                    // definition that references it fails in Find.
                    switch (itemTotalizador.ID_NOME_FUNCAO)
                    {
                        case COUNT:
                            setTotalizador(itemTotalizador, count(valuesCalcList), totalizadorCalc);
                            break;
                        case SUM:
                            setTotalizador(itemTotalizador, sum(valuesCalcList), totalizadorCalc);
                            break;
                        case MAX:
                            setTotalizador(itemTotalizador, max(valuesCalcList), totalizadorCalc);
                            break;
                        case MIN:
                            setTotalizador(itemTotalizador, min(valuesCalcList), totalizadorCalc);
                            break;
                        case AVG:
                            setTotalizador(itemTotalizador, avg(valuesCalcList), totalizadorCalc);
                            break;
                        case DESVIO_PADRAO:
                            setTotalizador(itemTotalizador, desvioPadrao(valuesCalcList), totalizadorCalc);
                            break;
                        case VARIANCE:
                            setTotalizador(itemTotalizador, variance(valuesCalcList), totalizadorCalc);
                            break;
                        case STDDEV_AVG:
                            setTotalizador(itemTotalizador, stddevAvg(valuesCalcList), totalizadorCalc);
                            break;
                        default:
                            setError("Função: " + itemTotalizador.ID_NOME_FUNCAO + " não encontrada");
                            break;
                    }
                });
        }

        /// <summary>
        /// Produces one value per result row: the grade of that row's group attribute. A group with
        /// no match yields 0 through FirstOrDefault, and a repeated group is counted once per row.
        /// </summary>
        private static List<double> getCalcTipoGrupo(int CD_MEDICAO_PARCELA, SPP_RESULTADOS2 itemMedicao)
        {
            List<int> cdGrupoAtributos = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_MEDICAO_PARCELA == CD_MEDICAO_PARCELA && a.CD_ITENS_MEDICAO == itemMedicao.CD_ITENS_MEDICAO).Select(i => i.CD_GRUPO_ATRIBUTO).ToList();
            List<double> valuesGrupo = new List<double>();

            cdGrupoAtributos.ForEach(cdGrupoAtributo =>
            {
                double notaGrupo = App.Database.Get<SPP_GRUPOS_ATRIBUTOS>().Where(a => a.CD_GRUPO_ATRIBUTO == cdGrupoAtributo).Select(i => i.VLR_NOTA).FirstOrDefault();
                valuesGrupo.Add(notaGrupo);
            });

            return valuesGrupo;
        }

        /// <summary>
        /// Produces one VLR_VARIAVEL per result row of the item.
        /// </summary>
        private static List<double> getCalcTipoVariavel(int CD_MEDICAO_PARCELA, SPP_RESULTADOS2 itemMedicao)
        {
            return App.Database.Get<SPP_RESULTADOS2>()
                .Where(a => a.CD_MEDICAO_PARCELA == CD_MEDICAO_PARCELA && a.CD_ITENS_MEDICAO == itemMedicao.CD_ITENS_MEDICAO)
                .Select(i => i.VLR_VARIAVEL).ToList();
        }

        /// <summary>
        /// Shows an alert only; the calculation carries on.
        /// </summary>
        private static void setError(string texto)
        {
            App.Navegador.DisplayAlert(AppResources.error, texto, AppResources.ok);
        }

        /// <summary>
        /// Works in two stages. Example: the function gives 10, OPERADOR_TOTALIZADOR "+" with an
        /// aggregate of 5 gives 15, then OPERADOR_CONSTANTE "*" with a constant of 2 gives 30, and
        /// rounding leaves 30.00.
        /// </summary>
        private static void setTotalizador(SPP_ITENS_MED_TOTALIZADOR itemTotalizador, double valorCalculadoDaFuncao, double totalizadorAgregado)
        {
            double valorTotalizador = calcByOperadorString(itemTotalizador.OPERADOR_TOTALIZADOR, valorCalculadoDaFuncao, totalizadorAgregado);
            double valorConstante = calcByOperadorString(itemTotalizador.OPERADOR_CONSTANTE, valorTotalizador, (double)itemTotalizador.VLR_CONSTANTE);

            //Setar à direita a quantidade de casas decimais que o GED retorna (apenas 2).
            //Caso contrário, poderá onerar itens de poda e pisos que dependam diretamente do resultado do totalizador.
            valorConstante = Math.Round(valorConstante, 2);

            // The entry is keyed by CD_ITEM_MED_TOTALIZADOR so that later definitions can find it
            // through cdItemMedTotalizador.
            totalizadores.Add(new TotalizadorMedicaoModel(itemTotalizador.CD_ITEM_MED_TOTALIZADOR, itemTotalizador.NOME_TOTALIZADOR, valorConstante));
        }

        /// <summary>
        /// A second operand of zero (no aggregated totalizer, no constant), or no operator, returns
        /// valor1 unchanged; e.g. 5 * 0 gives 5, and 0 + 4 gives 4.
        /// </summary>
        private static double calcByOperadorString(string operadorString, double valor1, double valor2)
        {
            if(operadorString == null || operadorString == "" || valor2 == 0)
            {
                return valor1;
            }

            // An unrecognised operator falls to the default, so it yields 0 rather than valor1.
            double result = 0;
            switch (operadorString)
            {
                case OPERADOR_SOMA:
                    result = valor1 + valor2;
                    break;
                case OPERADOR_SUBTRACAO:
                    result = valor1 - valor2;
                    break;
                case OPERADOR_MULTIPLICACAO:
                    result = valor1 * valor2;
                    break;
                case OPERADOR_DIVISAO:
                    // valor2 is never 0 here because of the early return.
                    result = valor1 / valor2;
                    break;
                case OPERADOR_EXPONENCIAL:
                    // A negative base with a fractional exponent gives NaN.
                    result = Math.Pow(valor1, valor2);
                    break;
                default:
                    setError("Operador: " + operadorString + " não encontrado");
                    break;
            }
            return result;
        }

        private static double count(List<double> values)
        {
            return values.Count();
        }

        private static double sum(List<double> values)
        {
            return values.Sum();
        }

        private static double min(List<double> values)
        {
            return values.Min();
        }

        private static double max(List<double> values)
        {
            return values.Max();
        }

        private static double avg(List<double> values)
        {
            return values.Average();
        }

        /// <summary>
        /// Sample standard deviation with an n-1 divisor; fewer than two values return -1. Example:
        /// for [2,4] the average is 3, the squared differences sum to 2, and the result is
        /// sqrt(2/1) ≈ 1.414. Average runs before the count check, so an empty list throws.
        /// </summary>
        public static double desvioPadrao(List<double> values)
        {
            var avg = values.Average();
            var sumOfSquaresOfDifferences = values.Sum(v => (v - avg) * (v - avg));
            var quantity = values.Count() - 1;
            if (quantity <= 0) return -1;
            return Math.Sqrt(sumOfSquaresOfDifferences / quantity);
        }

        /// <summary>
        /// Sample variance with an n-1 divisor, but fewer than two values give 0, not the -1 that
        /// desvioPadrao returns. Example: [2,4] gives 2/1 = 2.
        /// </summary>
        private static double variance(List<double> values)
        {
            double result = 0;

            if(values.Count > 1)
            {
                double avg = values.Average();
                double x = 0;

                foreach (double value in values)
                {
                    x += Math.Pow(value - avg, 2);
                }

                result = x / (values.Count() - 1);
            }

            return result;
        }

        /// <summary>
        /// Divides the standard deviation by the mean. A single value v gives -1/v, from
        /// desvioPadrao's -1.
        /// </summary>
        private static double stddevAvg(List<double> values)
        {
            return desvioPadrao(values) / avg(values);
        }

        /// <summary>
        /// Public, so callers can empty the shared list outside totalizar.
        /// </summary>
        public static void Clear()
        {
            totalizadores.Clear();
        }
    }
}
