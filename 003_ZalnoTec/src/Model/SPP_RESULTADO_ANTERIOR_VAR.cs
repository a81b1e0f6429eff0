/*
 * Holds an earlier result value for one measurement item at one position (measurement, planting,
 * plot, row, tree and stem), together with a validation code, its operator and an audit-only flag.
 */
namespace ZalnoTec.Model
{
    public class SPP_RESULTADO_ANTERIOR_VAR
    {
        /// <summary>
        /// Eight properties carry SQLite.PrimaryKey. The class does not derive from DratevikModel,
        /// so the DratevikModel cast in ZalnoTecDatabase.Save and UpdateTable throws for it.
        /// </summary>
        [SQLite.PrimaryKey]
        public int CD_MEDICAO { get; set; }

        [SQLite.PrimaryKey]
        public int CD_MEDICAO_PLANTIO { get; set; }

        [SQLite.PrimaryKey]
        public int CD_PARCELA { get; set; }

        [SQLite.PrimaryKey]
        public int NUM_FILA { get; set; }

        [SQLite.PrimaryKey]
        public int NUM_ARVORE { get; set; }

        [SQLite.PrimaryKey]
        public int NUM_FUSTE { get; set; }

        [SQLite.PrimaryKey]
        public int CD_ITENS_MEDICAO { get; set; }

        public double VALOR_RESULTADO { get; set; }
        public string OPERADOR_VALIDACAO { get; set; }

        [SQLite.PrimaryKey]
        public int CD_VALIDACAO { get; set; }
        public string FLAG_EXCLUSIVO_AUDITORIA { get; set; }
    }
}
