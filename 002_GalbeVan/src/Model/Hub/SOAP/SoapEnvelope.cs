/*
 * SOAP 1.1 envelope model used for every outgoing call. The payload sits under Body in the request
 * namespace, and ServerMethod replaces its placeholder element name with the action.
 */
using System.Xml.Serialization;

namespace GalbeVan.Model.Hub.SOAP
{
    [XmlRootAttribute(ElementName = "Envelope", Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    /// <summary>
    /// Data object que representa a envelope do SOAP 
    /// </summary>
    public class SoapEnvelope<T>
    {
        public Body<T> Body { get; set; }

        public SoapEnvelope(T content)
        {
            this.Body = new Body<T>(){Content_Body_Replaceble = content};
        }
        
        /// <summary>
        /// XmlSerializer needs this parameterless constructor.
        /// </summary>
        public SoapEnvelope()
        {

        }
    }

    public class Body<T>
    {
        [XmlElement(Namespace = "http://tempuri.org/")]
        public T Content_Body_Replaceble { get; set; }
    }
}
