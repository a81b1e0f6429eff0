/*
 * Registers the device with the hub. It posts the request with the RegisterDevice action, parses
 * the reply into a RegistroHub, then overwrites CdEmpresa and DeviceID from the request, so later
 * sync calls use the values the device sent.
 */
using GalbeVan.Control.Hub;
using GalbeVan.Model;
using GalbeVan.Model.Hub;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GalbeVan.Control
{
    class RegisterDevice : ServerMethod
    {
        internal async Task<RegistroHub> registraDispositivo(RegisterDeviceRequest request)
        {
            var response = await sendSoapData<RegisterDeviceRequest>(request, ServerMethod.RegisterDeviceAction);
            try
            {
                // With the Envelope as 0, element 4 is read as RegistroHub, whose XML root is
                // DeviceDataResp.
                RegistroHub registroHub = Xml.XmlParser.parse<RegistroHub>(response.Descendants().ElementAt(4));
                registroHub.CdEmpresa = request.companyCode;
                registroHub.DeviceID = request.serialNumber;
                return registroHub;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao obter dados de registro da resposta do servidor: " + response.ToString(), ex);
            }
           
        }
    }
}
