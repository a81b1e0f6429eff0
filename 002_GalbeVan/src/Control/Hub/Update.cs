/*
 * Runs two APK queries over the shared SOAP pipeline. obtemUltimaVersao asks for the
 * latest-version data and parses it into RetornoVersao. baixaAPP requests a package with
 * GetAPKVersion, forwards the progress callback and decodes the result string from Base64 into
 * bytes.
 */
using GalbeVan.Model.Hub.SOAP;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GalbeVan.Control.Hub
{
    public class Update : ServerMethod
    {
        /// <summary>
        /// Método responsável por obter a última versão do aplicativo
        /// </summary>
        /// <param name="appNamespace"></param>
        /// <param name="cdEmpresa"></param>
        public async Task<RetornoVersao> obtemUltimaVersao(String appNamespace, int cdEmpresa)
        {
            GetAPKVersion request = new GetAPKVersion() { pCdEmpresa = cdEmpresa, pNamespace = appNamespace };

            var response = await sendSoapData<GetAPKVersion>(request, ServerMethod.GetLatestAPKAction);
            try
            {
                // With the Envelope as element 0, index 3 is expected to be the
                // GetLatestAPKVersionResult element that RetornoVersao takes as its root.
                return Xml.XmlParser.parse<RetornoVersao>(response.Descendants().ElementAt(3));
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao obter dados de ultima versão" + response.ToString(), ex);
            }
        }

        /// <summary>
        /// Baixa o APK
        /// </summary>
        /// <param name="appNamespace"></param>
        /// <param name="cdEmpresa"></param>
        /// <param name="versao">Null caso deseje a última disponível</param>
        internal async Task<byte[]> baixaAPP(String appNamespace, int cdEmpresa, String versao, IProgress<decimal> callback = null)
        {
            GetAPKVersion request = new GetAPKVersion() { pCdEmpresa = cdEmpresa, pNamespace = appNamespace, pVersao = versao };

            var response = await sendSoapData<GetAPKVersion>(request, ServerMethod.GetAPKVersionAction, callback);
            try
            {
                // Index 2 is parsed as GetAPKVersionResponse. Its result text is Base64 and
                // decodes to raw bytes, which the entry class treats as gzip data.
                return Convert.FromBase64String(Xml.XmlParser.parse<GalbeVan.Model.Hub.SOAP.GetAPKVersionResponse>(response.Descendants().ElementAt(2)).GetAPKVersionResult);
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao obter dados da resposta ao baixar app" + response.ToString(), ex);
            }
        }
    }
}
