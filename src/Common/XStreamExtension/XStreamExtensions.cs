/*
 * Bridges an XStream and XmlDocument by going through the XML string in both directions.
 */
using System.Xml;

namespace VALRELIO.Runtime.Common.XStreamExtension
{
    /// <summary>
    /// XStream 与 XmlDocument 之间的转换
    /// </summary>
    public static class XStreamExtensions
    {
        public static XmlDocument ToDocument(this XStream.Core.XStream xstream, object obj)
        {
            XmlDocument doc = new XmlDocument();
            // LoadXml throws if the produced text is not well-formed XML.
            doc.LoadXml(xstream.ToXml(obj));
            return doc;
        }

        public static object FromDocument(this XStream.Core.XStream xstream, XmlDocument doc)
        {
            return xstream.FromXml(doc.OuterXml);
        }
    }
}
