/*
 * Names five configuration entries, from UsuarioLogado through NomeDispositivo, used as setting
 * keys.
 */
using Xamarin.Forms;

namespace ZalnoTec.Model
{
    public enum listaConfig
    {
        UsuarioLogado,
        UrlHUB,
        PortaHUB,
        CodEmpresa,
        NomeDispositivo
    }
}
