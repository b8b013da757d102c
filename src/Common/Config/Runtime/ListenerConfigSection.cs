/*
 * XML-bound listener list in which each handler element carries one type name, written in the
 * full-type-name-plus-assembly form shown above.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VALRELIO.Runtime.Config.Runtime
{
    /// <summary>
    /// listener 配置组：&lt;listener&gt;&lt;handler type="类型全名, 程序集名" /&gt;&lt;/listener&gt;
    /// </summary>
    [XmlRoot("listener")]
    public class ListenerConfigSection
    {
        [XmlElement("handler")]
        public List<Handler> Handlers { get; set; } = new List<Handler>();
    }

    public class Handler
    {
        [XmlAttribute("type")]
        public string TypeName { get; set; }
    }
}
