/*
 * Converts between objects and XElement with XmlSerializer. parse reads an element into a type.
 * toSyncXml serializes sync requests with SyncBaseRequest registered as an extra type. toXml
 * serializes SOAP envelopes with the "tem" prefix bound to the request namespace. Both writers go
 * through a MemoryStream, and the UTF-8 text is parsed back into an XElement.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace GalbeVan.Control.Xml
{
    public static class XmlParser
    {
        public static T parse<T>(XElement elementXml)
        {
            // The element's own default namespace becomes the serializer's default, so unqualified
            // model members match the reply element's namespace.
            return (T)(new XmlSerializer(typeof(T), elementXml.GetDefaultNamespace().NamespaceName).Deserialize(elementXml.CreateReader()));
        }

        /// <summary>
        /// Converte um objeto de Sync para Xml
        /// </summary>
        /// <param name="data">Dado que será convertido para xml</param>
        /// <returns></returns>
        public static XElement toSyncXml(Object data)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                using (var writer = new System.IO.StreamWriter(stream))
                {
                    new XmlSerializer(data.GetType(), new Type[] { typeof(Model.Hub.SyncBaseRequest) }).Serialize(writer, data);
                    return XElement.Parse(Encoding.UTF8.GetString(stream.ToArray(), 0, Convert.ToInt32(stream.Length)));
                }
            }
        }

        public static XElement toXml(this Object data)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                using (var writer = new System.IO.StreamWriter(stream))
                {
                    XmlSerializerNamespaces xns = new XmlSerializerNamespaces();
                    // Binding the prefix gives elements in that namespace, such as the body
                    // content, a "tem:" prefix in the output.
                    xns.Add("tem", "http://tempuri.org/");
                    new XmlSerializer(data.GetType(), new Type[] { data.GetType() }).Serialize(writer, data, xns);
                    return XElement.Parse(Encoding.UTF8.GetString(stream.ToArray(), 0, Convert.ToInt32(stream.Length)));
                }
            }
        }
    }
}
