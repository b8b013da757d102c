/*
 * XML-bound list of modules, each with an integer serial number, a name and a data string. The
 * list is read from the modules section, and GetModule looks one entry up by its serial number.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VALRELIO.Runtime.Config.Runtime
{
    /// <summary>
    /// modules 配置组：&lt;modules&gt;&lt;module serialNumber="1" name="Sales" data="..." /&gt;&lt;/modules&gt;
    /// </summary>
    [XmlRoot("modules")]
    public class ModulesConfig
    {
        [XmlElement("module")]
        public List<ModuleItemConfig> Modules { get; set; } = new List<ModuleItemConfig>();

        /// <summary>
        /// 返回序列号对应的模块，没有则返回 null
        /// </summary>
        public ModuleItemConfig GetModule(int serialNumber)
        {
            // List.Find returns the first match in document order, so with duplicate serial
            // numbers the later entries are never returned; with no match it returns null.
            return Modules.Find(module => module.SerialNumber == serialNumber);
        }
    }

    public class ModuleItemConfig
    {
        /// <summary>
        /// A module element without serialNumber gets 0.
        /// </summary>
        [XmlAttribute("serialNumber")]
        public int SerialNumber { get; set; }

        [XmlAttribute("name")]
        public string ModuleName { get; set; }

        [XmlAttribute("data")]
        public string Data { get; set; }
    }
}
