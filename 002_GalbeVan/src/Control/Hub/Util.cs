/*
 * Static helpers for the hub client. unzipGzip inflates a gzip byte array fully in memory.
 * ComparaVersoes decides whether the server version differs from the local one or is newer, and it
 * turns dotted version text into a number to compare.
 */
using GalbeVan.Model.Hub.SOAP;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace GalbeVan.Control.Hub
{
    public class Util
    {
        public static async Task<byte[]> unzipGzip(byte[] zipedFile)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                using (var csStream = new System.IO.Compression.GZipStream(new System.IO.MemoryStream(zipedFile), System.IO.Compression.CompressionMode.Decompress))
                {
                    int nRead;
                    byte[] buffer = new byte[1024];
                    // Copies the data in 1 KB chunks until ReadAsync returns 0, which marks the
                    // end of the decompressed data.
                    while ((nRead = await csStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await ms.WriteAsync(buffer, 0, nRead);
                    }

                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Compara a versão disponível no servidor com a atual do dispositivo
        /// </summary>
        /// <param name="versaoHub">Versão do servidor HUB</param>
        /// <param name="versaoLocal">Versão do dispositivo</param>
        /// <returns></returns>
        public static Boolean ComparaVersoes(RetornoVersao versaoHub, RetornoVersao versaoLocal)
        {
            // Any difference in numVersao returns true, whichever side is larger. Only when the
            // numbers match are the DcrVersao texts compared, and the result is true when the
            // local one is lower.
            if (versaoLocal.numVersao != versaoHub.numVersao)
            {
                return versaoLocal.numVersao != versaoHub.numVersao;
            }
            else
            {
                var hubVersion = getVersaoFromString(versaoHub.DcrVersao);
                var version = getVersaoFromString(versaoLocal.DcrVersao);
                return version < hubVersion;
            }
        }

       
        private static float getVersaoFromString(string versao)
        {
            // Commas and dots are removed before parsing, so "1.2.3" becomes 123. Null or empty
            // text counts as 0.
            versao = string.IsNullOrEmpty(versao) ? "0" : versao;
            versao = versao.Replace(",", "").Replace(".", "");
            return float.Parse(versao, CultureInfo.InvariantCulture);
        }
    }
}
