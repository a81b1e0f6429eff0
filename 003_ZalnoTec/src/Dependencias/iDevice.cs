/*
 * Device contract: device info, opening another app with optional JSON extras, notifications, and
 * listing or deleting files.
 */
using System.Collections.Generic;

namespace ZalnoTec.Dependencias
{
    public interface iDevice
    {
        string GetInfo();
        void OpenAppNorbebex(string extraJSON = "");
        void enviarNotificacao(string titulo, string texto, string objJSON, string Extra);
        List<ArquivoFoto> GetFiles();
        string GetPath();
        void Deleta(string path);
    }
}
