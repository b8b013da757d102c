/*
 * XML-bound sequence settings naming a data source and a pool size. PoolSize is 50 whenever the
 * poolSize attribute is absent.
 */
using System.Xml.Serialization;

namespace VALRELIO.Runtime.Config.Runtime
{
    /// <summary>
    /// database 配置组中的序列生成器配置：&lt;sequence dataSourceName="default" poolSize="50" /&gt;
    /// </summary>
    public class AppSequence
    {
        [XmlAttribute("dataSourceName")]
        public string DataSourceName { get; set; }

        [XmlAttribute("poolSize")]
        public int PoolSize { get; set; } = 50;
    }
}
