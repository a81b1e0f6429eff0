/*
 * Table row defining one totalizer of a measurement item: its aggregate function, its calculation
 * order, and an optional referenced totalizer and constant, each applied through its own operator
 * string.
 */
using SQLite;

namespace ZalnoTec.Model
{
    public class SPP_ITENS_MED_TOTALIZADOR : DratevikModel
    {
        /// <summary>
        /// Ignore leaves Id out of the table mapping; the key is CD_ITEM_MED_TOTALIZADOR.
        /// </summary>
        [Ignore]
        public int Id { get; set; }
        [PrimaryKey]
        public int CD_ITEM_MED_TOTALIZADOR { get; set; }
        public int CD_ITENS_MEDICAO { get; set; }
        public int VLR_ORDEM_CALCULO { get; set; }
        public string NOME_TOTALIZADOR{ get; set; }
        public string ID_NOME_FUNCAO { get; set; }
        public string OPERADOR_CONSTANTE { get; set; }
        public decimal VLR_CONSTANTE { get; set; }
        public string OPERADOR_TOTALIZADOR { get; set; }
        public int CD_ITEM_MED_TOTALIZADOR_CALC { get; set; }
    }
}
