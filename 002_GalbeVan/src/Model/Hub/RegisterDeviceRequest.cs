/*
 * Request and reply shapes for device registration. The request's property names become the XML
 * element names sent to the RegisterDevice operation.
 */
using System.Xml.Serialization;

namespace GalbeVan.Model.Hub
{
    public class RegisterDeviceRequest
    {
        public string deviceDescription { get; set; }
        public string serialNumber { get; set; }
        public int companyCode { get; set; }
        public string groupDeviceId { get; set; }
        public string AppVersion { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName="RegisterDeviceResult")]
    public class RegisterDeviceResponse
    {
        public RegistroHub registroHubData { get; set; }
    }
}
