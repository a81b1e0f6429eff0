/*
 * Body payload for the Sync action, carrying the already-serialized sync request as a nested XML
 * element.
 */
using System.Xml.Linq;
using System.Xml.Serialization;

namespace GalbeVan.Model.Hub.SOAP
{
    [XmlRootAttribute(ElementName = "Sync")]
    public class SyncSoap
    {
        public XElement xmlDocumentIn { get; set; }

        public SyncSoap(XElement _xmlDocumentIn)
        {
            this.xmlDocumentIn = _xmlDocumentIn;
        }
        public SyncSoap()
        {

        }
    }
}
