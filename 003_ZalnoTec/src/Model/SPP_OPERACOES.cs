/*
 * Maps an operation row with its objective and plot-size codes and builds display labels from
 * those fields.
 */
using SQLite;

namespace ZalnoTec.Model
{
    public class SPP_OPERACOES : DratevikModel
    {
        public int CD_ASSOC_PRESC_OPER { get; set; }
        public int CD_OPERACAO { get; set; }
        public string NOM_OPERACAO { get; set; }
        public int CD_PRESCRICAO { get; set; }
        public int CD_OBJETIVO_MEDICAO { get; set; }
        public string ABREV_OBJETIVO_MEDICAO { get; set; }

        /// <summary>
        /// Joins the code and the abbreviation with a hyphen, so 3 and "AB" give "3-AB".
        /// </summary>
        public string cdObjetivoDescricao
        {
            get
            {
                return CD_OBJETIVO_MEDICAO + "-" + ABREV_OBJETIVO_MEDICAO;
            }
        }
        public int CD_TAMANHO_PARCELA { get; set; }
        public float NUM_TAMANHO_PARCELA { get; set; }
        public string FLAG_QUALIDADE { get; set; }
        public string FLAG_PADRAO { get; set; }


        [Ignore]
        public string DCR_OPERACAO
        {
            get
            {
                return this.NOM_OPERACAO + " - " + this.CD_OPERACAO;
            }
        }

        /// <summary>
        /// Puts the size first, then the bracketed operation code and the name: size 400, code 12
        /// and name "X" give "400-[12] X". The float is formatted in the current culture.
        /// </summary>
        [Ignore]
        public string DCR_OPERACAO_TAMANHO_PARCELA
        {
            get
            {
                return this.NUM_TAMANHO_PARCELA + "-[" + this.CD_OPERACAO + "] " + this.NOM_OPERACAO;
            }
        }
    }
}
