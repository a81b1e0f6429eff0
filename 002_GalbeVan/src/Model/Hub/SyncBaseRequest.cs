using System;
using System.Xml.Serialization;

namespace GalbeVan.Model.Hub
{
    /// <summary>
    /// Classe responsável por montar as requesições para sincronismo do hub
    /// </summary>
    public abstract class SyncBaseRequest
    {
        [XmlIgnore]
        public abstract String ActionDesc { get; }

        /// <summary>
        /// The empty setter exists only so XmlSerializer writes the property. The value always
        /// comes from ActionDesc.
        /// </summary>
        public String Action { get { return ActionDesc; } set { } }

        [XmlElement]
        public String SerialNumber { get; set; }
        [XmlElement]
        public int CompanyCode { get; set; }
        [XmlElement]
        public int UserCode { get; set; }

        /// <summary>
        /// Método responsável por montar o request base do SOAP para sincronismo do hub
        /// </summary>
        internal void montaRequest(RegistroHub registroHub)
        {
            // Overwrites any company or serial already on the request with the registered values.
            this.CompanyCode = registroHub.CdEmpresa;
            this.SerialNumber = registroHub.DeviceID;
        }

        protected SyncBaseRequest()
        {

        }
    }
}
