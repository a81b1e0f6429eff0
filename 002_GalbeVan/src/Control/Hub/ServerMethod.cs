/*
 * Base for every hub call. The constructor builds one HttpClient and one POST request from the
 * shared Connection settings. sendSoapData wraps a payload in a SoapEnvelope, serializes it, swaps
 * the body placeholder for the action name, posts it and buffers the reply into an XDocument.
 * Subclasses then pick an element from that document by position and deserialize it.
 * Connection.URL and Connection.Timeout must be set before an instance is created, because they
 * are read only here.
 */
using GalbeVan.Model.Hub.SOAP;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace GalbeVan.Control.Hub
{
    public abstract class ServerMethod
    {
        private HttpClient httpClient;
        private HttpRequestMessage httpRequest;

        internal const string RegisterDeviceAction = "RegisterDevice";
        internal const string SyncAction = "Sync";
        internal const string GetAPKVersionAction = "GetAPKVersion";
        internal const string GetLatestAPKAction = "GetLatestAPKVersion";
        private String nsp = "http://tempuri.org/";

        /// <summary>
        /// Inicia as configurações padrões para envio de solicitações
        /// </summary>
        public ServerMethod()
        {
            httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/xml"));
            httpClient.BaseAddress = new Uri(Connection.URL);
            httpClient.Timeout = Connection.Timeout;

            // HttpClient will not send the same HttpRequestMessage twice, so each instance serves
            // one call. The entry class creates a new subclass object for every call.
            httpRequest = new HttpRequestMessage()
            {
                RequestUri = new Uri(Connection.URL),
                Method = HttpMethod.Post
            };
        }

        /// <summary>
        /// Converte em soap e envia o obejto 
        /// </summary>
        /// <param name="request"></param>
        protected async Task<XDocument> sendSoapData<T>(T request, string action, IProgress<decimal> callback = null)
        {
            var soapRequest = new SoapEnvelope<T>(request);

            httpRequest.Headers.Clear();
            httpRequest.Headers.Add("SOAPAction", nsp + action);

            string strXml = Xml.XmlParser.toXml(soapRequest).ToString();
            // The SoapEnvelope body property is named by this placeholder. Replacing it makes the
            // body element the operation name, such as Sync. Every occurrence in the text is
            // replaced.
            strXml = strXml.Replace("Content_Body_Replaceble", action);

            //Cria e seta o formato da requisição
            httpRequest.Content = new StringContent(strXml, Encoding.UTF8, "text/xml");
            httpRequest.Content.Headers.ContentType = new MediaTypeHeaderValue("text/xml");

            // ResponseHeadersRead returns as soon as the headers arrive, so the body can be read
            // in chunks below with progress reported as it streams.
            var response = await httpClient.SendAsync(httpRequest, HttpCompletionOption.ResponseHeadersRead);

            var stream = await response.Content.ReadAsStreamAsync();

            decimal totalRead = 0;

            using (var ms = new System.IO.MemoryStream())
            using (var csStream = await response.Content.ReadAsStreamAsync())
            {
                byte[] buffer = new byte[512 * 1024];
                int nRead;
                while ((nRead = await csStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await ms.WriteAsync(buffer, 0, nRead);


                    if (callback != null)
                    {
                        totalRead += nRead;
                        // With a Content-Length the report is a percentage: 1,048,576 bytes read
                        // of 2,097,152 gives 0.5 * 100 = 50. Without one, the raw byte count so
                        // far is reported.
                        var porcentage = response.Content.Headers.ContentLength == null ? totalRead : (totalRead / response.Content.Headers.ContentLength.Value) * 100;
                        if (callback != null)
                        {
                            callback.Report(porcentage);
                            // The one-millisecond delay yields between chunks, which gives the
                            // progress receiver a chance to run.
                            await Task.Delay(1);
                        }
                    }
                }

                // Rewind so that XDocument.Load reads the buffered reply from the start.
                ms.Position = 0;

                return XDocument.Load(ms);
            }
        }

        /// <summary>
        /// Envia requisição para busca do download do APK
        /// </summary>
        /// <param name="request"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        private async Task<HttpResponseMessage> getHttpResponse<T>(T request, string action)
        {
            var soapRequest = new SoapEnvelope<T>(request);

            httpRequest.Headers.Clear();
            httpRequest.Headers.Add("SOAPAction", nsp + action);

            string strXml = Xml.XmlParser.toXml(soapRequest).ToString();
            strXml = strXml.Replace("Content_Body_Replaceble", action);

            //Cria e seta o formato da requisição
            httpRequest.Content = new StringContent(strXml, Encoding.UTF8, "text/xml");
            httpRequest.Content.Headers.ContentType = new MediaTypeHeaderValue("text/xml");

            var httpResponse = await httpClient.SendAsync(httpRequest);
            return httpResponse;
        }
    }
}
