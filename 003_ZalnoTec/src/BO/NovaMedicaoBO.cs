/*
 * Lists the distinct processo values of measurement objectives whose CD_PROCESSO appears in at
 * least one SPP_ORDEM_SERVICO_QUALI row; no exception is caught, so query errors reach the caller.
 */
using System.Collections.Generic;
using System.Linq;
using ZalnoTec.Model;

namespace ZalnoTec.BO
{
    public class NovaMedicaoBO
    {
        public List<SPP_OBJETIVOS_MEDICAO> getProcessos()
        {
            var sql = @"
                select distinct processo
                from SPP_OBJETIVOS_MEDICAO x 
                where exists
                    (
                      select null 
                      from SPP_ORDEM_SERVICO_QUALI y
                      where y.CD_PROCESSO = x.CD_PROCESSO
                    )";
            return App.Database.ExecuteEscalar<SPP_OBJETIVOS_MEDICAO>(sql);
        }

    }
}
