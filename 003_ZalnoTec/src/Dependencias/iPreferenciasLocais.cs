/*
 * Key-value preference store; reads take a fallback for when no value is found.
 */
namespace ZalnoTec.Dependencias
{
    public interface iPreferenciasLocais
    {
        string obtemPreferencia(string preferencia, string padrao = "");
        void salvaPreferencia(string preferencia, string valor);
    }
}
