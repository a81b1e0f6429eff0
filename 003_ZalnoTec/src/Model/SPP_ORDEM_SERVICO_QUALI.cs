/*
 * A service-order record with two read-only labels built from its codes and names for display.
 */
using System;

namespace ZalnoTec.Model
{
    public class SPP_ORDEM_SERVICO_QUALI : DratevikModel
    {
        public int CD_ORDEM_SERVICO { get; set; }
        public int CD_UNIDADE_GESTAO { get; set; }
        public int CD_PROCESSO { get; set; }
        public int CD_FORNECEDOR { get; set; }
        public string NOME_FORNECEDOR { get; set; }
        public string DCR_ORDEM_SERVICO { get; set; }
        public string ABREV_UNIDADE_GESTAO { get; set; }

        public string cdProcesso_cdFornecedor
        {
            get
            {
                // The two codes are joined with no separator. For example, process 12 and supplier
                // 345 with name "Acme" give "12345 - Acme", the same text as process 1 and
                // supplier 2345.
                return CD_PROCESSO.ToString() + CD_FORNECEDOR.ToString() + " - " + NOME_FORNECEDOR;
            }
        }

        public string cdAbrev_UnidadeGestao
        {
            get
            {
                // Trim is called on ABREV_UNIDADE_GESTAO, so it must not be null when this label
                // is read.
                return CD_UNIDADE_GESTAO.ToString().Trim() + " - " + ABREV_UNIDADE_GESTAO.Trim();
            }
        }
    }
}
