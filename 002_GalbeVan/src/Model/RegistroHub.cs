/*
 * Registration data returned by the hub and kept by the entry class. XmlSerializer fills it from
 * the DeviceDataResp element, and the DataContract attributes choose what a data-contract
 * serializer sees.
 */
using System;
using System.Xml.Serialization;

namespace GalbeVan.Model
{
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.Xml.Serialization.XmlRootAttribute("DeviceDataResp")]
    public class RegistroHub
    {
        [System.Runtime.Serialization.DataMemberAttribute(), XmlElement(ElementName = "deviceID")]
        public string DeviceID { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(), XmlElement(ElementName = "regKeyERP")]
        public string RegKeyERP { get; set; }

        [System.Runtime.Serialization.IgnoreDataMemberAttribute(), XmlElement(ElementName = "LogoCompany")]
        internal string logo { get; set; }

        /// <summary>
        /// XmlSerializer reads only public members, so LogoCompany is filled through this property
        /// and stored in the internal logo.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMemberAttribute(), XmlElement(ElementName = "LogoCompany")]
        public string LogoCompany { get { return logo; } set { logo = value; } }

        /// <summary>
        /// Decodes the Base64 logo text on every read. A null logo makes FromBase64String throw.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] Logo { get { return System.Convert.FromBase64String(logo); } }

        /// <summary>
        /// Not read from the XML. RegisterDevice fills it from the registration request.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CdEmpresa { get; set; }

        public RegistroHub()
        {
           
        }
    }
}
