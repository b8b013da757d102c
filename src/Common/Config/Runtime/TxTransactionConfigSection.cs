using System.Xml.Serialization;

namespace VALRELIO.Runtime.Config.Runtime
{
    /// <summary>
    /// txTransaction 配置组：&lt;txTransaction propagation="Required" isolation="ReadCommitted" timeout="30" /&gt;
    /// </summary>
    [XmlRoot("txTransaction")]
    public class TxTransactionConfigSection
    {
        [XmlAttribute("propagation")]
        public string Propagation { get; set; }

        [XmlAttribute("isolation")]
        public string Isolation { get; set; }

        /// <summary>
        /// 超时秒数，-1 为事务系统的默认值
        /// </summary>
        [XmlAttribute("timeout")]
        public int Timeout { get; set; } = -1;
    }
}
