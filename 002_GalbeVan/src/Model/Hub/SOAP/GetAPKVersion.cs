using System.Xml.Serialization;

namespace GalbeVan.Model.Hub.SOAP
{
    /// <summary>
    /// Request do serviço que busca informações sobre a última versão do aplicativo
    /// </summary>
    public class GetAPKVersion
    {
        /// <summary>
        /// Namespace do APP desejado, utilizado como identificador
        /// </summary>
        public string pNamespace { get; set; }
        /// <summary>
        /// Código da empresa do usuário atual
        /// </summary>
        public int pCdEmpresa { get; set; }
        
        /// <summary>
        /// Caso o aplicativo desejado fo especifico para uma empresa, a versão deverá ser infora
        /// Caso contrário será retornada a última versão disponível
        /// </summary>
        public string pVersao { get; set; }
    }

    /// <summary>
    /// GetAPKVersionResult holds the app package as base64 text.
    /// </summary>
    public class GetAPKVersionResponse
    {
        public string GetAPKVersionResult { get; set; }
    }
}
