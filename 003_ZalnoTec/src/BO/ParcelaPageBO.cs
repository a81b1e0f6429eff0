/*
 * Fetches single records tied to a measurement objective code. Each method returns null when
 * nothing matches, or when the query throws after the error is printed to the console.
 */
using ZalnoTec.Model;
using System;
using System.Linq;

namespace ZalnoTec.BO
{
    public class ParcelaPageBO
    {
        /// <summary>
        /// Picks one intensity item with FLAG_TIPO 'H' that is linked to the objective through
        /// CD_ITENS_MEDICAO. The filter on b.CD_OBJETIVO_MEDICAO discards rows that have no joined
        /// objective, so only linked items can come back. When several rows match, LIMIT 1 keeps
        /// one of them, since no ORDER BY is given.
        /// </summary>
        public SPP_ITENS_MED_INTENSIDADE getSppItensMedIntensidadeAltura(int cdObjetivoMedicao)
        {
            try
            {
                var sql = @"SELECT
                                DISTINCT *
                            FROM 
                                SPP_ITENS_MED_INTENSIDADE a
                                LEFT JOIN SPP_OBJETIVOS_MEDICAO b ON 
                                     a.CD_ITENS_MEDICAO = b.CD_ITENS_MEDICAO
                            WHERE 
                                b.CD_OBJETIVO_MEDICAO={0} AND
                                a.FLAG_TIPO = 'H'
                            LIMIT 1";
                sql = string.Format(sql, cdObjetivoMedicao);

                return App.Database.ExecuteEscalar<SPP_ITENS_MED_INTENSIDADE>(sql).FirstOrDefault();
            }catch(Exception e) {
                Console.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Looks up the objective by code without the CD_NIVEL filter that ObjetivoPageBO applies.
        /// </summary>
        public SPP_OBJETIVOS_MEDICAO getSppObjetivoMedicao(int cdObjetivoMedicao)
        {
            try
            {
                var sql = @"SELECT
                                *
                            FROM 
                                SPP_OBJETIVOS_MEDICAO a
                            WHERE 
                                a.CD_OBJETIVO_MEDICAO={0}
                            LIMIT 1";

                sql = string.Format(sql, cdObjetivoMedicao);

                return App.Database.ExecuteEscalar<SPP_OBJETIVOS_MEDICAO>(sql).FirstOrDefault();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }
    }
}
