/*
 * Sends a sync request. The constructor stamps the device registration onto the request, and
 * sendSync wraps it in SyncSoap, posts it with the Sync action and deserializes the reply into P.
 */
using GalbeVan.Model;
using GalbeVan.Model.Hub;
using GalbeVan.Model.Hub.SOAP;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GalbeVan.Control.Hub
{
    public class Sync : ServerMethod
    {
        private SyncBaseRequest request;
        public Sync(SyncBaseRequest request, RegistroHub registroHub)
        {
            this.request = request;
            request.montaRequest(registroHub);
        }

        public async Task<P> sendSync<R, P>(R request) where R : GalbeVan.Model.Hub.SyncBaseRequest
        {
            SyncSoap soapRequest = new SyncSoap(Xml.XmlParser.toSyncXml(request));
            var response = await sendSoapData<SyncSoap>(soapRequest, ServerMethod.SyncAction);
            try
            {
                // Counting the Envelope root as 0, element 4 in document order is taken as the
                // result. On a mismatch the whole reply text is rethrown.
                return Xml.XmlParser.parse<P>(response.Descendants().ElementAt(4));
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao obter retorno de Sync: " + response.ToString(), ex);
            }
        }
    }
}
