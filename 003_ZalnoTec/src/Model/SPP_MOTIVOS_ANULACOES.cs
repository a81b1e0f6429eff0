/*
 * Maps CD_MOTIVO_ANULACAO with its description; Ignore keeps Id out of the mapped columns.
 */
using SQLite;

namespace ZalnoTec.Model
{
    class SPP_MOTIVOS_ANULACOES : DratevikModel
    {
        [PrimaryKey, AutoIncrement, Ignore]
        public int Id { get; set; }
        public int CD_MOTIVO_ANULACAO { get; set; }
        public string DCR_MOTIVO_ANULACAO { get; set; }
    }
}
