using System.Collections.Generic;
using System.Xml.Serialization;

namespace VALRELIO.Runtime.Config.Runtime
{
    /// <summary>
    /// system 配置组：&lt;system firstWeekDay="1" languages="zh-CN, en"&gt;&lt;add key="debug" value="true" /&gt;&lt;/system&gt;
    /// </summary>
    [XmlRoot("system")]
    public class SystemConfigSection
    {
        /// <summary>
        /// 一周的起始日，0 为星期日
        /// </summary>
        [XmlAttribute("firstWeekDay")]
        public int FirstWeekDayOffset { get; set; }

        /// <summary>
        /// 支持的语言，以逗号或空格分隔，第一个为默认语言
        /// </summary>
        [XmlAttribute("languages")]
        public string SupportLaguages { get; set; }

        /// <summary>
        /// 预定义的全局常量
        /// </summary>
        [XmlElement("add")]
        public List<KeyValue> AppSettings { get; set; } = new List<KeyValue>();
    }

    public class KeyValue
    {
        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }
    }
}
