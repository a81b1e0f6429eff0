/*
 * Builds a SOAP envelope for one of four hub operations, posts it through one shared HttpClient
 * from a background task, parses the reply and reports it through the matching Completed event.
 * Each public ...Async method gives Invoke three things: a writer for its parameters, a converter
 * for the result element and a callback that raises its event. Invoke writes the body on the
 * caller's thread. PostAsync then sends it and turns a fault, an HTTP error or an unexpected reply
 * into an exception. Url and Timeout are read once per call. The HubCompletedEventArgs classes
 * carry either the converted value or the caught exception to handlers.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace ZalnoTec.Droid.wsHub
{
    /// <summary>
    /// Client of the hub's WS_DratevikHub service: SOAP 1.1, document/literal, namespace
    /// http://tempuri.org/. Each ...Async call posts in the background and raises its ...Completed
    /// event through the caller's synchronization context (the thread pool when there is none),
    /// with the result or the error: a SOAP fault is a SoapFaultException, a transport failure,
    /// time-out or HTTP error without a fault is a WebException.
    /// </summary>
    public class WS_DratevikHub
    {
        const string Ns = "http://tempuri.org/";
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        /// <summary>
        /// Every instance and every call share this one client. Its own limit is infinite because
        /// PostAsync gives each request a separate limit, taken from the Timeout property through a
        /// CancellationTokenSource.
        /// </summary>
        static readonly HttpClient http = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        /// <summary>
        /// Read once when a call starts. A missing or malformed address fails inside the background
        /// try block, so it reaches the handler as the event's Error and is not thrown to the
        /// caller.
        /// </summary>
        public string Url { get; set; }

        /// <summary>Milliseconds.</summary>
        public int Timeout { get; set; } = 100000;

        /// <summary>
        /// Raised once per call of the matching ...Async method. If nothing is subscribed, the
        /// result is dropped.
        /// </summary>
        public event RegisterDeviceCompletedEventHandler RegisterDeviceCompleted;
        public event SyncCompletedEventHandler SyncCompleted;
        public event ZipSyncCompletedEventHandler ZipSyncCompleted;
        public event SyncZipCompletedEventHandler SyncZipCompleted;

        /// <summary>
        /// Any null string parameter is left out of the request, not sent empty, because Param
        /// skips null values. companyCode is written with the invariant culture, so it is always
        /// plain digits with an optional minus sign and never uses a locale's format.
        /// </summary>
        public void RegisterDeviceAsync(string deviceDescription, string serialNumber, int companyCode, string groupDeviceId, string AppVersion, object userState = null)
        {
            Invoke("RegisterDevice", w =>
            {
                Param(w, "deviceDescription", deviceDescription);
                Param(w, "serialNumber", serialNumber);
                Param(w, "companyCode", companyCode.ToString(System.Globalization.CultureInfo.InvariantCulture));
                Param(w, "groupDeviceId", groupDeviceId);
                Param(w, "AppVersion", AppVersion);
            }, FirstElement, userState, (r, e) => RegisterDeviceCompleted?.Invoke(this, new RegisterDeviceCompletedEventArgs(r, e, userState)));
        }

        public void SyncAsync(XmlNode xmlDocumentIn, object userState = null)
        {
            // The event receives the first child element inside <SyncResult>, not the result
            // element itself. A missing result, or one holding only text, gives null.
            Invoke("Sync", w => Param(w, "xmlDocumentIn", xmlDocumentIn), FirstElement, userState,
                (r, e) => SyncCompleted?.Invoke(this, new SyncCompletedEventArgs(r, e, userState)));
        }

        public void ZipSyncAsync(XmlNode xmlDocumentIn, object userState = null)
        {
            // <ZipSyncResult> holds base64 text, which is decoded to bytes. A missing element
            // gives null. Text that is not valid base64 throws FormatException inside the
            // background try block, so it arrives as the event's Error.
            Invoke("ZipSync", w => Param(w, "xmlDocumentIn", xmlDocumentIn), r => r == null ? null : Convert.FromBase64String(r.InnerText), userState,
                (r, e) => ZipSyncCompleted?.Invoke(this, new ZipSyncCompletedEventArgs(r, e, userState)));
        }

        public void SyncZipAsync(XmlNode xmlDocumentIn, byte[] file, object userState = null)
        {
            Invoke("SyncZip", w =>
            {
                Param(w, "xmlDocumentIn", xmlDocumentIn);
                if (file != null) Param(w, "file", Convert.ToBase64String(file));
            }, FirstElement, userState, (r, e) => SyncZipCompleted?.Invoke(this, new SyncZipCompletedEventArgs(r, e, userState)));
        }

        static void Param(XmlWriter w, string name, string value)
        {
            // The element is written in the operation's namespace. A null value writes nothing, so
            // the server sees the parameter as absent rather than empty.
            if (value != null) w.WriteElementString(name, Ns, value);
        }

        static void Param(XmlWriter w, string name, XmlNode node)
        {
            // A whole XmlDocument is replaced by its root element, so the XML declaration and
            // other document-level nodes are not copied into the envelope. A document with no
            // root, or a null node, leaves the parameter out.
            if (node is XmlDocument doc) node = doc.DocumentElement;
            if (node == null) return;
            // The node is nested inside a wrapper element named after the parameter. For example,
            // passing <Dados/> as xmlDocumentIn gives <xmlDocumentIn><Dados/></xmlDocumentIn>.
            w.WriteStartElement(name, Ns);
            node.WriteTo(w);
            w.WriteEndElement();
        }

        static XmlNode FirstElement(XmlNode result)
        {
            // Skips text, whitespace and comment nodes and returns the first child that is an
            // element. Null input, or a node with no child element, gives null.
            for (XmlNode n = result?.FirstChild; n != null; n = n.NextSibling)
                if (n.NodeType == XmlNodeType.Element) return n;
            return null;
        }

        /// <summary>
        /// Sends the operation, converts its &lt;OpResult&gt; element (null when absent) and hands the
        /// value or the error to done.
        /// </summary>
        void Invoke<T>(string op, Action<XmlWriter> writeParams, Func<XmlElement, T> convert, object userState, Action<T, Exception> done)
        {
            // Created on the calling thread so that it captures that thread's synchronization
            // context. PostOperationCompleted later sends the callback back to that context and
            // ends the operation, so each call must post exactly once.
            AsyncOperation asyncOp = AsyncOperationManager.CreateOperation(userState);
            // Url and Timeout are copied before the task starts, so changing the properties
            // afterwards does not affect a request already running.
            string url = Url;
            int timeout = Timeout;
            // The envelope is built here, synchronously. An exception from writeParams is thrown
            // straight to the caller of the ...Async method and does not go to the event.
            var body = new MemoryStream();
            // UTF8Encoding(false) keeps a byte-order mark out of the body, so the body matches the
            // utf-8 charset declared in Content-Type. Disposing the writer flushes everything into
            // body, which has to happen before body.ToArray runs.
            using (var w = XmlWriter.Create(body, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartDocument();
                w.WriteStartElement("soap", "Envelope", SoapNs);
                w.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                w.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
                w.WriteStartElement("Body", SoapNs);
                w.WriteStartElement(op, Ns);
                writeParams(w);
                // These three calls close the operation element, then Body, then Envelope.
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndElement();
            }

            // The task is not awaited: the method returns at once and every outcome travels
            // through done.
            Task.Run(async () =>
            {
                T result = default;
                Exception error = null;
                try
                {
                    result = convert(await PostAsync(url, timeout, op, body.ToArray()));
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                // Runs after the try block, so success and failure each post exactly one
                // completion. When error is set, result stays at its default value.
                asyncOp.PostOperationCompleted(_ => done(result, error), null);
            });
        }

        static async Task<XmlElement> PostAsync(string url, int timeout, string op, byte[] body)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new ByteArrayContent(body) };
            request.Content.Headers.TryAddWithoutValidation("Content-Type", "text/xml; charset=utf-8");
            request.Headers.TryAddWithoutValidation("SOAPAction", "\"" + Ns + op + "\"");

            HttpResponseMessage response;
            byte[] content;
            // One token source covers both sending the request and reading the body, so Timeout
            // limits the whole exchange. A value of zero or less means no limit.
            using (request)
            using (var cts = new CancellationTokenSource(timeout > 0 ? timeout : System.Threading.Timeout.Infinite))
            {
                try
                {
                    response = await http.SendAsync(request, cts.Token);
                    content = await response.Content.ReadAsByteArrayAsync(cts.Token);
                }
                catch (OperationCanceledException ex)
                {
                    // Cancelling the time-out token is reported as a WebException with status
                    // Timeout.
                    throw new WebException("The operation has timed out.", ex, WebExceptionStatus.Timeout, null);
                }
                catch (HttpRequestException ex)
                {
                    // Every HttpRequestException becomes a WebException with status
                    // ConnectFailure, whatever its underlying cause.
                    throw new WebException(ex.Message, ex, WebExceptionStatus.ConnectFailure, null);
                }
            }

            var doc = new XmlDocument();
            // A body that is not XML is tolerated only when the status is an error, so that the
            // HTTP status can be reported below. For a 2xx reply the XmlException propagates and
            // becomes the event's Error. DTD processing is prohibited, so a reply that carries a
            // DOCTYPE fails to parse.
            try
            {
                using (var reader = XmlReader.Create(new MemoryStream(content), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
                    doc.Load(reader);
            }
            catch (XmlException) when (!response.IsSuccessStatusCode)
            {
                doc = null;
            }

            // The null-conditional lookups let a missing document, root or Body fall through as
            // first == null.
            XmlElement soapBody = doc?.DocumentElement?["Body", SoapNs];
            XmlElement first = soapBody == null ? null : (XmlElement)FirstElement(soapBody);
            // The fault is checked before the status because SOAP 1.1 servers send faults with
            // HTTP 500. Checking the status first would replace the fault text with a generic
            // protocol error.
            if (first != null && first.LocalName == "Fault" && first.NamespaceURI == SoapNs)
                throw new SoapFaultException(first["faultcode"]?.InnerText, first["faultstring"]?.InnerText ?? "SOAP fault");
            if (!response.IsSuccessStatusCode)
                throw new WebException($"The remote server returned an error: ({(int)response.StatusCode}) {response.ReasonPhrase}.", WebExceptionStatus.ProtocolError);
            // A successful reply must wrap its payload in <opResponse>, for example
            // <SyncResponse>. Anything else is rejected rather than read as an empty result.
            if (first == null || first.LocalName != op + "Response")
                throw new InvalidOperationException("Unexpected response to " + op + ".");
            // Looks up <opResult> in the tempuri namespace. If it is absent the value is null,
            // which every converter turns into a null result.
            return first[op + "Result", Ns];
        }
    }

    /// <summary>A SOAP fault answered by the hub.</summary>
    public class SoapFaultException : Exception
    {
        public string Code { get; }
        public SoapFaultException(string code, string message) : base(message) { Code = code; }
    }

    public delegate void RegisterDeviceCompletedEventHandler(object sender, RegisterDeviceCompletedEventArgs e);
    public delegate void SyncCompletedEventHandler(object sender, SyncCompletedEventArgs e);
    public delegate void ZipSyncCompletedEventHandler(object sender, ZipSyncCompletedEventArgs e);
    public delegate void SyncZipCompletedEventHandler(object sender, SyncZipCompletedEventArgs e);

    /// <summary>Result throws (wrapping Error) when the call failed, as generated proxies do.</summary>
    public abstract class HubCompletedEventArgs<T> : AsyncCompletedEventArgs
    {
        readonly T result;
        /// <summary>
        /// The cancelled flag is always false because these calls offer no way to cancel.
        /// </summary>
        protected HubCompletedEventArgs(T result, Exception error, object userState) : base(error, false, userState) { this.result = result; }
        /// <summary>
        /// Handlers should check Error before reading Result, because reading Result after a failed
        /// call throws.
        /// </summary>
        public T Result { get { RaiseExceptionIfNecessary(); return result; } }
    }

    public class RegisterDeviceCompletedEventArgs : HubCompletedEventArgs<XmlNode>
    {
        internal RegisterDeviceCompletedEventArgs(XmlNode result, Exception error, object userState) : base(result, error, userState) { }
    }

    public class SyncCompletedEventArgs : HubCompletedEventArgs<XmlNode>
    {
        internal SyncCompletedEventArgs(XmlNode result, Exception error, object userState) : base(result, error, userState) { }
    }

    public class ZipSyncCompletedEventArgs : HubCompletedEventArgs<byte[]>
    {
        internal ZipSyncCompletedEventArgs(byte[] result, Exception error, object userState) : base(result, error, userState) { }
    }

    public class SyncZipCompletedEventArgs : HubCompletedEventArgs<XmlNode>
    {
        internal SyncZipCompletedEventArgs(XmlNode result, Exception error, object userState) : base(result, error, userState) { }
    }
}
