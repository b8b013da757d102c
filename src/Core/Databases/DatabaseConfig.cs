/*
 * XML-bound database group: a list of data sources, each with a name, provider, database type and
 * key/value connection settings, plus an optional sequence element. SequenceConfig is not read
 * from XML; it is loaded from AppSequence during startup. Instance always goes through the
 * configuration manager, so it follows reloads of the config folder.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml.Serialization;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Config.Runtime;

namespace VALRELIO.Runtime.Core.Databases
{
    /// <summary>
    /// database 配置组：
    /// &lt;database&gt;
    ///   &lt;dataSource name="default" provider="Mono.Data.Sqlite" databaseType="sqlite"&gt;&lt;add key="Data Source" value="app.db" /&gt;&lt;/dataSource&gt;
    ///   &lt;sequence dataSourceName="default" poolSize="50" /&gt;
    /// &lt;/database&gt;
    /// </summary>
    [XmlRoot("database")]
    public class DatabaseConfig
    {
        /// <summary>
        /// 当前配置中的数据库配置
        /// </summary>
        public static DatabaseConfig Instance
        {
            // While the files are unchanged, every read returns the same cached object. After a
            // change, a fresh DatabaseConfig with a new, unloaded SequenceConfig is returned.
            get { return VALRELIOConfigurationManager.VALRELIOConfiguration.GetSection<DatabaseConfig>(); }
        }

        /// <summary>
        /// Starts empty, so a database group without dataSource elements has no providers.
        /// </summary>
        [XmlElement("dataSource")]
        public List<DbProviderConfig> Providers { get; set; } = new List<DbProviderConfig>();

        /// <summary>
        /// 配置的序列生成器设置，没有配置时为 null
        /// </summary>
        [XmlElement("sequence")]
        public AppSequence AppSequence { get; set; }

        /// <summary>
        /// 序列生成器配置
        /// </summary>
        [XmlIgnore]
        public SequenceConfig SequenceConfig { get; } = new SequenceConfig();
    }

    /// <summary>
    /// 数据源配置
    /// </summary>
    public class DbProviderConfig
    {
        [XmlAttribute("name")]
        public string DataSourceName { get; set; }

        [XmlAttribute("provider")]
        public string ProviderName { get; set; }

        [XmlAttribute("databaseType")]
        public string DatabaseType { get; set; }

        [XmlElement("add")]
        public List<KeyValue> Settings { get; set; } = new List<KeyValue>();

        /// <summary>
        /// 连接字符串的各项设置
        /// </summary>
        [XmlIgnore]
        public NameValueCollection Values
        {
            get
            {
                // A new collection is built on every read, so changes to it do not reach Settings.
                NameValueCollection values = new NameValueCollection();
                foreach (KeyValue setting in Settings)
                {
                    // The indexer replaces earlier values, and keys ignore case, so two adds for
                    // "Data Source" and "data source" leave only the second value.
                    values[setting.Key] = setting.Value;
                }
                return values;
            }
        }
    }
}
