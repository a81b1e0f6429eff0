/*
 * Contract for updating the app from supplied bytes and reading its version.
 */
using System.Threading.Tasks;

namespace ZalnoTec.Dependencias
{
    public interface IAtualizador
    {
        Task atualizaApp(byte[] appBytes);
        string GetDcrVersion();

        int GetNumberVersion();
    }
}
