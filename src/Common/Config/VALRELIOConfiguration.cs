/*
 * Loads every *.xml file in a config folder and indexes each child element of each file's root by
 * element name. GetSection later turns the element whose name equals a class's XmlRoot name into
 * an instance of that class, lazily and once per type. Because files are read in ordinal name
 * order and entries are overwritten, a group defined more than once keeps its last definition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace VALRELIO.Runtime.Config
{
    /// <summary>
    /// 配置：config 目录下每个 *.xml 文件根元素的每个子元素是一个配置组，组名就是元素名，
    /// 也是配置类的 XmlRoot 名称。
    /// </summary>
    public class VALRELIOConfiguration
    {
        /// <summary>
        /// Raw XML of each group, keyed by element name; filled only in the constructor.
        /// </summary>
        private readonly Dictionary<string, XmlElement> _sections = new Dictionary<string, XmlElement>();
        /// <summary>
        /// One deserialized object per requested type; it lives as long as this configuration
        /// object.
        /// </summary>
        private readonly Dictionary<Type, object> _sectionObjects = new Dictionary<Type, object>();

        public VALRELIOConfiguration(string configDirectory)
        {
            if (!Directory.Exists(configDirectory))
            {
                // A missing folder leaves the configuration empty, so every GetSection returns new
                // T() and IsExistSection is false.
                return;
            }
            string[] files = Directory.GetFiles(configDirectory, "*.xml");
            // Ordinal order makes overrides predictable: if a.xml and b.xml both define database,
            // b.xml wins. Upper case sorts first, so B.xml would come before a.xml.
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by a file are not
                // fetched while loading.
                doc.XmlResolver = null;
                // A malformed file throws here and aborts the whole constructor.
                doc.Load(file);
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    // Comments, whitespace and text under the root are skipped; only elements
                    // become groups.
                    if (node is XmlElement)
                    {
                        _sections[node.Name] = (XmlElement)node;
                    }
                }
            }
        }

        public bool IsExistSection(string sectionName)
        {
            return _sections.ContainsKey(sectionName);
        }

        /// <summary>
        /// 读取类型 T 的 XmlRoot 名称对应的配置组；配置中没有该组时返回 new T()。
        /// 同一配置对象对同一类型总是返回同一个实例。
        /// </summary>
        public T GetSection<T>() where T : new()
        {
            lock (_sectionObjects)
            {
                object section;
                if (!_sectionObjects.TryGetValue(typeof(T), out section))
                {
                    // A type without XmlRoot never matches a group and always gets new T().
                    XmlRootAttribute root = (XmlRootAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(XmlRootAttribute));
                    XmlElement element;
                    if (root != null && _sections.TryGetValue(root.ElementName, out element))
                    {
                        // The deserializer reads the stored element itself, so its name must match
                        // the XmlRoot name, which the lookup guarantees.
                        section = new XmlSerializer(typeof(T)).Deserialize(new XmlNodeReader(element));
                    }
                    else
                    {
                        section = new T();
                    }
                    // Every caller shares the cached instance, so changes made to it are seen by
                    // later GetSection calls on this object.
                    _sectionObjects.Add(typeof(T), section);
                }
                return (T)section;
            }
        }
    }
}
