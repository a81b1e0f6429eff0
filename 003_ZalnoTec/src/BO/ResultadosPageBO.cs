/*
 * Supports a results screen for field measurements by reading the local database and the device's
 * file list. ExistFotoMedicaoPlantio checks whether a photo exists for a plot measurement.
 * ResultadosVariaisLinFilArvFus builds a one-line summary for a row/tree/stem group. It reads the
 * measurement objectives of App.Respondendo.MEDICAO, then looks up one result per objective key
 * through queryGrupo. The remaining getters load grouped rows or a single result. Each query is
 * built with String.Format and run through App.Database.ExecuteEscalar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ZalnoTec.Class;
using ZalnoTec.Dependencias;
using ZalnoTec.Model;
using Xamarin.Forms;

namespace ZalnoTec.BO
{
    public class ResultadosPageBO
    {

        public bool ExistFotoMedicaoPlantio(string ID_PROJETO, string CD_TALHAO, string NRO_PARCELA, int CD_MEDICAO_PLANTIO)
        {

            bool existe = true;
            var arqui = DependencyService.Get<iDevice>();

            // The key joins the four values and drops every dot, e.g. "P1" + "T.2" + "3" + 4 gives
            // "P1T234".
            var s = (ID_PROJETO + CD_TALHAO + NRO_PARCELA + CD_MEDICAO_PLANTIO.ToString()).Replace(".", ""); /*Nome do arquivo*/
            // Matches the key followed by an optional underscore, an optional single digit and
            // ".jpg", ignoring case, so "P1T234.jpg" and "p1t234_2.JPG" both count. The pattern is
            // unanchored, so it may match anywhere inside a path.
            Regex reg = new Regex((s + @"(_)?(\d)?\.jpg"), RegexOptions.IgnoreCase);

            // Returns false only when no file path from the device matches.
            if (arqui.GetFiles().Where(x => reg.IsMatch(x.Caminho)).Count() == 0)
            {
                existe = false;
            }
            return existe;
        }

        /// <summary>
        /// Returns the first SPP_RESULTADOS2 row for the group's identifiers, the objective key and
        /// the origin flag, limited to levels 1, 3 and 5 as in getListSppObjetivosMedicao. Returns
        /// null when no row matches.
        /// </summary>
        private SPP_RESULTADOS2 queryGrupo(SPP_RESULTADOS_LIST_GROUP resultadoListaGroup, int itemChave, string flagOrigemItemMedicao)
        {
            string query = @"SELECT 
                            *
                        FROM
                          SPP_RESULTADOS2
                        WHERE
                          CD_CHAVE = {0} AND
                          NUM_FILA = {1} AND
                          NUM_ARVORE = {2} AND
                          NUM_FUSTE = {3} AND
                          CD_MEDICAO = {4} AND
                          CD_PARCELA = {5} AND
                          CD_MEDICAO_PARCELA = {6} AND
                          FLAG_ORIGEM_ITEM_MEDICAO LIKE '{7}' AND
                          (CD_NIVEL = 1 OR CD_NIVEL = 5 OR CD_NIVEL = 3)
                        LIMIT 
                            1
";

            query = String.Format(query,
                itemChave,
                resultadoListaGroup.NUM_FILA,
                resultadoListaGroup.NUM_ARVORE,
                resultadoListaGroup.NUM_FUSTE,
                resultadoListaGroup.CD_MEDICAO,
                resultadoListaGroup.CD_PARCELA,
                resultadoListaGroup.CD_MEDICAO_PARCELA,
                flagOrigemItemMedicao?.Replace("'", "''")
                );

            return App.Database.ExecuteEscalar<SPP_RESULTADOS2>(query).FirstOrDefault();


        }

        public string ResultadosVariaisLinFilArvFus(SPP_RESULTADOS_LIST_GROUP resultadoListaGroup)
        {
            string currentResultado = string.Empty;
            // The later OrderByDescending becomes the primary sort and the stable OrderBy keeps
            // sequence order within each level. Items are therefore ordered by CD_NIVEL
            // descending, then NUM_ITEM_MEDICAO_SEQ.
            foreach (var itemObjMedicao in getListSppObjetivosMedicao(App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO).OrderBy(_ => _.NUM_ITEM_MEDICAO_SEQ).OrderByDescending(_ => _.CD_NIVEL).ToList())
            {
                var nomeVariavel = string.Empty;
                var valorVariavel = string.Empty;

                // Variable labels are cut to their first three characters so every column has the
                // same width.
                if (itemObjMedicao.NOM_CHAVE.Length > 3)
                {
                    nomeVariavel = itemObjMedicao.NOM_CHAVE.Substring(0, 3);
                }
                else
                {
                    nomeVariavel = itemObjMedicao.NOM_CHAVE;
                }

                var resultado2 = queryGrupo(resultadoListaGroup, itemObjMedicao.CD_CHAVE, itemObjMedicao.FLAG_ORIGEM_ITEM_MEDICAO);

                // When no result exists the value stays empty, so the variable still gets a
                // column.
                if (!DratevikExtend.isEmptyOrNull(resultado2))
                {
                    valorVariavel = resultado2.nome_variavel;
                }

                // Each item appends a segment with name and value trimmed and left-padded to three
                // characters. For example, "DAP" with "12.5" gives " | DAP: 12.5" and "H" with no
                // value gives " |   H:    ". A closing " | " is added after the loop.
                currentResultado = currentResultado + " | " +
                                   nomeVariavel.Trim().PadLeft(3, ' ') +
                                   ": " +
                                   valorVariavel.Trim().PadLeft(3, ' ');

            }

            return currentResultado + " | ";
        }

        /// <summary>
        /// Loads the objective items of one measurement objective at levels 1, 3 and 5. Returns
        /// null if the query throws.
        /// </summary>
        List<SPP_OBJETIVOS_MEDICAO> getListSppObjetivosMedicao(int cdObjetivoMedicao)
        {
            try
            {
                string query = @"SELECT
                                *
                            FROM 
                                SPP_OBJETIVOS_MEDICAO a
                            WHERE 
                                a.CD_OBJETIVO_MEDICAO={0} AND
                                (a.CD_NIVEL == 1 OR a.CD_NIVEL == 5 OR a.CD_NIVEL == 3)";
                query = string.Format(query, cdObjetivoMedicao);

                return App.Database.ExecuteEscalar<SPP_OBJETIVOS_MEDICAO>(query).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Loads the result groups of one plot measurement, ordered by row, tree, stem and section.
        /// Returns null if the query throws.
        /// </summary>
        public List<SPP_RESULTADOS_LIST_GROUP> getSppResultadosListGroup(int cdMedicaoParcela,
            int cdParcela,
            int cdMedicao)
        {
            try
            {
                string query = @"SELECT
                                *
                            FROM 
                                SPP_RESULTADOS_LIST_GROUP a
                            WHERE 
                                a.CD_MEDICAO_PARCELA={0} AND
                                a.CD_PARCELA={1} AND
                                a.CD_MEDICAO={2}
                            ORDER BY
                                a.NUM_FILA,
                                a.NUM_ARVORE,
                                a.NUM_FUSTE,
                                a.NUM_SECAO";

                query = string.Format(query, cdMedicaoParcela, cdParcela, cdMedicao);

                return App.Database.ExecuteEscalar<SPP_RESULTADOS_LIST_GROUP>(query).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns any one result for the plot and measurement. Returns null when none exists or
        /// the query throws.
        /// </summary>
        public SPP_RESULTADOS2 getSppResultados2(int cdParcela, int cdMedicao)
        {
            try
            {
                string query = @"SELECT
                                *
                            FROM 
                                SPP_RESULTADOS2 a
                            WHERE 
                                a.CD_PARCELA={0} AND
                                a.CD_MEDICAO={1}
                            LIMIT 1";

                query = string.Format(query, cdParcela, cdMedicao);

                return App.Database.ExecuteEscalar<SPP_RESULTADOS2>(query).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

    }
}
