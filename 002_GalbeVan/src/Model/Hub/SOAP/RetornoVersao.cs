using System.Xml.Serialization;

namespace GalbeVan.Model.Hub.SOAP
{
    /// <summary>
    /// The root name must match the element that obtemUltimaVersao picks out of the response.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName="GetLatestAPKVersionResult")]
    /// <summary>
    /// Response do serviço que busca informações sobre a última versão do aplicativo
    /// </summary>
    public class RetornoVersao
    {
        public string DcrVersao { get; set; }
        public int numVersao { get; set; }
    }
}
