/*
 * Plain data class holding three int and two string auto-properties, with no logic of its own.
 */
namespace ZalnoTec.Class
{
    public class ResultadoSelecaoValidacao
    {
        public int CD_ITENS_MED_INTENSIDADE { get; set; }
        public string FLAG_tipo { get; set; }
        public string VARIAVEL { get; set; }
        public int VLR_FATOR { get; set; }
        public int NUM_ARVORE { get; set; }
    }
}
