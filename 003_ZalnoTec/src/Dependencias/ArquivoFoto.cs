/*
 * Holds one photo file path in its Caminho property.
 */
namespace ZalnoTec.Dependencias
{
    public class ArquivoFoto
    {
        public string Caminho { get; set; }
    }
}
