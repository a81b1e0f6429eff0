/*
 * Loads measurement objectives and parcels by code from the local database. Any exception is
 * written to the console and null is returned in place of a result.
 */
using ZalnoTec.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalnoTec.BO
{
    public class ObjetivoPageBO
    {
        /// <summary>
        /// Returns the objective with this code unless its CD_NIVEL is 3. That case, a missing code
        /// and a failed query all return null.
        /// </summary>
        public SPP_OBJETIVOS_MEDICAO getSppMedicoesParcela(int cdObjetivoMedicao)
        {
            try
            {
                var sql = @"SELECT
                                *
                            FROM 
                                SPP_OBJETIVOS_MEDICAO a
                            WHERE 
                                a.CD_OBJETIVO_MEDICAO = {0} AND 
                                a.CD_NIVEL != 3
                            LIMIT 1";

                sql = string.Format(sql, cdObjetivoMedicao);

                return App.Database.ExecuteEscalar<SPP_OBJETIVOS_MEDICAO>(sql).FirstOrDefault();
            }
            catch (Exception e) {
                Console.WriteLine(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Returns every parcel of the measurement. The list is empty when the measurement has no
        /// parcels, and null is returned only when the query throws.
        /// </summary>
        public List<SPP_MEDICOES_PARCELAS> getListSppMedicoesParcela(int cdMedicao) {
            try
            {
                var sql = @"SELECT
                                *
                            FROM 
                                SPP_MEDICOES_PARCELAS a
                            WHERE 
                                a.CD_MEDICAO = {0}";

                sql = string.Format(sql, cdMedicao);

                return App.Database.ExecuteEscalar<SPP_MEDICOES_PARCELAS>(sql).ToList();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return null;
        }
    }
}
