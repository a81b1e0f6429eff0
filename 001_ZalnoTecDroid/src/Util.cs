/*
 * Builds the XML parameter blocks sent with sync requests. getElementosBase turns a RegistroHUB
 * into an ordered list of ElementoXML name/value/type entries, and the createXmlParameters methods
 * append action-specific empty fields. One of the two getDadosFromElementos overloads then
 * serializes the list into an element named dsFieldName, with one child per entry tagged by a type
 * attribute holding the .NET type name.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;

namespace ZalnoTec.Droid
{
    public class Util
    {
        /// <summary>
        /// Returns an empty string instead of null, so callers can concatenate or compare the
        /// result without a null check.
        /// </summary>
        public static string RetornaString(Object obj)
        {
            if (obj != null)
                return obj.ToString();
            else
                return "";
        }

        public static List<ElementoXML> getElementosBase(ZalnoTec.WS.RegistroHUB dados, string dsFieldName, string action)
        {
            List<ElementoXML> elementos = new List<ElementoXML>();

            // List order becomes child-element order in the XML; the five fixed entries always
            // come first, followed by whichever optional ones are non-null.
            elementos.Add(new ElementoXML("Action", action, typeof(string)));
            elementos.Add(new ElementoXML("SerialNumber", dados.deviceSerial, typeof(string)));
            // Numbers are stored as text but tagged typeof(int), so a company code of 12 is
            // written as <CompanyCode type="Int32">12</CompanyCode>.
            elementos.Add(new ElementoXML("CompanyCode", dados.cdEmpresa.ToString(), typeof(int)));
            elementos.Add(new ElementoXML("UserCode", (dados.UserCode).ToString(), typeof(int)));
            elementos.Add(new ElementoXML("RegisterKey", dados.regKeyERP, typeof(string)));
            // A null optional field is omitted entirely rather than written as an empty element;
            // an empty string is still written.
            if(dados.OSCode != null)
                elementos.Add(new ElementoXML("OSCode", dados.OSCode, typeof(string)));
            if (dados.ManagementUnit != null)
                elementos.Add(new ElementoXML("ManagementUnit", dados.ManagementUnit, typeof(string)));
            if (dados.FlagQualidade != null)
                elementos.Add(new ElementoXML("FlagQualidade", dados.FlagQualidade, typeof(string)));
            return elementos;
        }

        public static XmlNode getDadosFromElementos(string dsFieldName, List<ElementoXML> elementos)
        {
            // This overload creates its own XmlDocument and never appends the root to it, so the
            // node belongs to that private document and must go through ImportNode before being
            // inserted into another one.
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode xmlPrincipal = xmlDoc.CreateElement(dsFieldName);

            // Add Type anyType to principal
            XmlAttribute tipoPrincipal = xmlDoc.CreateAttribute("type");
            tipoPrincipal.Value = "anyType";
            xmlPrincipal.Attributes.Append(tipoPrincipal);

            foreach (ElementoXML e in elementos)
            {
                XmlElement xElemento = xmlDoc.CreateElement(e.nome);
                xElemento.InnerText = e.valor;

                XmlAttribute xTipo = xmlDoc.CreateAttribute("type");
                // Type.Name gives the short CLR name, e.g. "String" for typeof(string) and "Int32"
                // for typeof(int).
                xTipo.Value = e.tipo.Name;
                
                xElemento.Attributes.Append(xTipo);

                xmlPrincipal.AppendChild(xElemento);
            }
            return xmlPrincipal;
        }

        /// <summary>
        /// Builds the nodes from the caller's document, so the result can be appended there
        /// directly; unlike the other overload, it puts no anyType attribute on the root and
        /// rewrites blank numeric values.
        /// </summary>
        public static XmlNode getDadosFromElementos(XmlDocument xmlDoc, string dsFieldName, List<ElementoXML> elementos)
        {
            XmlNode xmlPrincipal = xmlDoc.CreateElement(dsFieldName);

            foreach (ElementoXML e in elementos)
            {
                XmlElement xElemento = xmlDoc.CreateElement(e.nome);
                // Int32 or Double entries whose value is empty or only whitespace get the literal
                // text "null": "  " with typeof(int) becomes <X type="Int32">null</X>, while
                // string entries keep their empty text.
                if (((e.tipo == typeof(Int32)) || (e.tipo == typeof(Double))) &&
                   (string.IsNullOrEmpty(e.valor.Trim())))
                {
                    xElemento.InnerText = "null";
                }
                else
                {
                    xElemento.InnerText = e.valor;
                }


                XmlAttribute xTipo = xmlDoc.CreateAttribute("type");
                xTipo.Value = e.tipo.Name;

                xElemento.Attributes.Append(xTipo);

                xmlPrincipal.AppendChild(xElemento);
            }
            return xmlPrincipal;
        }

        /// <summary>
        /// The default dadosBytes is a zeroed struct whose nome is null, so nothing extra is added
        /// unless a caller passes an element named exactly "FileContent".
        /// </summary>
        public static XmlNode createXmlParametersSync(XmlDocument xmlDoc, ZalnoTec.WS.RegistroHUB dados, string dsFieldName, string action, ElementoXML dadosBytes = new ElementoXML())
        {
            List<ElementoXML> elementos = getElementosBase(dados, dsFieldName, action);

            // These two fields are always sent empty, after the base entries and before any
            // FileContent entry.
            elementos.Add(new ElementoXML("EtUrlapp", "", typeof(string)));
            elementos.Add(new ElementoXML("EtUsuario", "", typeof(string)));
            if (dadosBytes.nome == "FileContent")
            {
                elementos.Add(dadosBytes);
            }

            return getDadosFromElementos(xmlDoc, dsFieldName, elementos);
        }

        public static XmlNode createXmlParametersSync(ZalnoTec.WS.RegistroHUB dados, string dsFieldName, string action)
        {
            List<ElementoXML> elementos = getElementosBase(dados, dsFieldName, action);

            elementos.Add(new ElementoXML("EtUrlapp", "", typeof(string)));
            elementos.Add(new ElementoXML("EtUsuario", "", typeof(string)));

            // Uses the self-contained overload, so the returned node has type="anyType" on its
            // root and its own owner document.
            return getDadosFromElementos(dsFieldName, elementos);
        }

        public static XmlNode createXmlParametersDownloadSync(ZalnoTec.WS.RegistroHUB dados, string dsFieldName, string action)
        {
            List<ElementoXML> elementos = getElementosBase(dados, dsFieldName, action);

            // The download request sends this fixed set of empty Et* fields after the base
            // entries, in this order.
            elementos.Add(new ElementoXML("EtCliente", "", typeof(string)));
            elementos.Add(new ElementoXML("EtDocume", "", typeof(string)));
            elementos.Add(new ElementoXML("EtEmpresa", "", typeof(string)));
            elementos.Add(new ElementoXML("EtEquipHabCf", "", typeof(string)));
            elementos.Add(new ElementoXML("EtEquipamento", "", typeof(string)));
            elementos.Add(new ElementoXML("EtEspecie", "", typeof(string)));
            elementos.Add(new ElementoXML("EtFornecedor", "", typeof(string)));
            elementos.Add(new ElementoXML("EtLocal", "", typeof(string)));
            elementos.Add(new ElementoXML("EtLote", "", typeof(string)));
            elementos.Add(new ElementoXML("EtLotedoc", "", typeof(string)));
            elementos.Add(new ElementoXML("EtManejo", "", typeof(string)));
            elementos.Add(new ElementoXML("EtMotivo", "", typeof(string)));
            elementos.Add(new ElementoXML("EtProduto", "", typeof(string)));
            elementos.Add(new ElementoXML("EtProjeto", "", typeof(string)));
            elementos.Add(new ElementoXML("EtRegiao", "", typeof(string)));
            elementos.Add(new ElementoXML("EtRegional", "", typeof(string)));
            elementos.Add(new ElementoXML("EtSerie", "", typeof(string)));
            elementos.Add(new ElementoXML("EtSituacao", "", typeof(string)));
            elementos.Add(new ElementoXML("EtSubregiao", "", typeof(string)));
            elementos.Add(new ElementoXML("EtTalhao", "", typeof(string)));
            elementos.Add(new ElementoXML("EtUsuario", "", typeof(string)));

            return getDadosFromElementos(dsFieldName, elementos);
        }
    }

    /// <summary>
    /// Mutable value type, so each copy is independent, and its default value has null nome, valor
    /// and tipo.
    /// </summary>
    public struct ElementoXML
    {
        public string nome;
        public string valor;
        public Type tipo;

        public ElementoXML(string _nome, string _valor, Type _tipo)
        {
            nome = _nome;
            valor = _valor;
            tipo = _tipo;
        }
    }
}
