using Xamarin.Forms;

namespace ZalnoTec.Class
{
    /// <summary>
    /// Actions a screen can request on a record: save, cancel, delete, deactivate, activate, send.
    /// </summary>
    public enum DratevikAcoes
    {
        SALVAR,
        CANCELAR,
        EXCLUIR,
        INATIVO,
        ATIVO,
        ENVIAR
    }
}
