/*
 * Reads the local database for result rows that still need sending, meaning FLAG_ENVIADO is null
 * or 'N', and most queries also require FINALIZADO to equal STATUS_APONTAMENTO.finalizado. Each
 * method fills an SQL template with string.Format and runs it through App.Database.ExecuteEscalar,
 * mapping rows to the model type given as the generic argument. The unit codes returned by
 * getUnidadesGestaoEnvio are the same values that getListNaoEnviadosByUG filters on. Every method
 * catches exceptions and writes the message to the console. On failure, list methods return an
 * empty list or null, and single-row methods return null.
 */
using ZalnoTec.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalnoTec.BO
{
    public class EnviarDadosPageBO
    {
        /// <summary>
        /// Returns each pending, finalized CD_UNIDADE_GESTAO once, in ascending order; DISTINCT and
        /// GROUP BY both remove duplicates. If the query fails, the list stays empty.
        /// </summary>
        public List<int> getUnidadesGestaoEnvio()
        {
            List<int> unidades = new List<int>();
            try
            {
                var sql = @"SELECT DISTINCT
                                a.CD_UNIDADE_GESTAO
                            FROM 
                                SPP_RESULTADOS2 a
                            WHERE
                               (a.FLAG_ENVIADO IS NULL OR a.FLAG_ENVIADO = 'N') AND
                                a.FINALIZADO = {0}
                           GROUP BY
                                a.CD_UNIDADE_GESTAO
                           ORDER BY
                                a.CD_UNIDADE_GESTAO";
                sql = string.Format(sql, ZalnoTec.Model.STATUS_APONTAMENTO.finalizado);
                // Only CD_UNIDADE_GESTAO is selected, so it is the only property read from each
                // mapped row.
                App.Database.ExecuteEscalar<SPP_RESULTADOS2>(sql).ToList().ForEach(x => { unidades.Add(x.CD_UNIDADE_GESTAO); });
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return unidades;
        }

        /// <summary>
        /// Joins parcels to their pending, finalized results, and GROUP BY a.CD_PARCELA keeps one
        /// row per parcel even when it has several such results. Returns null rather than an empty
        /// list when the query fails, so callers must check for null.
        /// </summary>
        public List<SPP_MEDICOES_PARCELAS> getListParcelasEnvio()
        {
            try
            {
                var sql = @"SELECT
                                *
                            FROM 
                                SPP_MEDICOES_PARCELAS a
                            JOIN
                                SPP_RESULTADOS2 b ON
                                b.CD_MEDICAO_PARCELA = a.CD_MEDICAO_PARCELA
                            WHERE 
                                (b.FLAG_ENVIADO IS NULL OR b.FLAG_ENVIADO = 'N') AND
                                b.FINALIZADO = {0}
                            GROUP BY
                                a.CD_PARCELA";
                sql = string.Format(sql, ZalnoTec.Model.STATUS_APONTAMENTO.finalizado);
                return App.Database.ExecuteEscalar<SPP_MEDICOES_PARCELAS>(sql).ToList();
            }
            catch (Exception e) {
                Console.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the first row not yet sent, or null when none is left or the query fails. Unlike
        /// the other queries, it does not check FINALIZADO, so an unfinished row can be returned.
        /// </summary>
        public SPP_RESULTADOS2 getParcelaPendente()
        {
            try
            {
                var sql = @"SELECT
                                *
                            FROM 
                                SPP_RESULTADOS2 a
                            WHERE 
                                (a.FLAG_ENVIADO IS NULL OR a.FLAG_ENVIADO = 'N')";
                // The template has no placeholders, so this leaves the text unchanged.
                sql = string.Format(sql);
                return App.Database.ExecuteEscalar<SPP_RESULTADOS2>(sql).FirstOrDefault();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Rows are ordered by CD_MEDICAO and then NRO_PARCELA, so the parcels of one measurement
        /// sit together and in order. Returns an empty list on error.
        /// </summary>
        public List<SPP_RESULTADOS2> getListNaoEnviadosByUG(int cdUnidadeGestao)
        {
            List<SPP_RESULTADOS2> lst = new List<SPP_RESULTADOS2>();
            try
            {
                var sql = @"SELECT 
                                *
                            FROM 
                                SPP_RESULTADOS2 a
                            WHERE
                                (a.FLAG_ENVIADO IS NULL OR a.FLAG_ENVIADO = 'N') AND
                                a.FINALIZADO = {0} AND
                                a.CD_UNIDADE_GESTAO = {1}
                           ORDER BY
                                 a.CD_MEDICAO,
                                 a.NRO_PARCELA";
                sql = string.Format(sql,
                                    ZalnoTec.Model.STATUS_APONTAMENTO.finalizado,
                                    cdUnidadeGestao
                                    );
                lst = App.Database.ExecuteEscalar<SPP_RESULTADOS2>(sql).ToList();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return lst;
        }

        /// <summary>
        /// LIMIT 1 together with FirstOrDefault yields the matching measurement, or null when the
        /// code is absent or the query fails.
        /// </summary>
        public SPP_MEDICOES getSppMedicao(int cdMedicao)
        {
            try
            {
                var sql = @"SELECT 
                                *
                            FROM 
                                SPP_MEDICOES a
                            WHERE
                                a.CD_MEDICAO = {0}
                            LIMIT 1";
                sql = string.Format(sql, cdMedicao);
                return App.Database.ExecuteEscalar<SPP_MEDICOES>(sql).FirstOrDefault();
            }
            catch (Exception er)
            {
                Console.WriteLine(er.Message);
                return null;
            }
        }
    }
}
