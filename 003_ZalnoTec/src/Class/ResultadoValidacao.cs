/*
 * Internal plain data class of six int auto-properties, usable only inside its assembly, with no
 * logic.
 */
namespace ZalnoTec.Class
{
    class ResultadoValidacao
    {
        public int TOTAL_VAR { get; set;}
        public int TOTAL_ESPERADO { get; set; }
        public int TOTAL_GRUPO { get; set; }
        public int NUM_FILA { get; set; }
        public int NUM_ARVORE { get; set; }
        public int NUM_FUSTE { get; set; }
    }
}
