namespace VALRELIO.Runtime.Core.Loaders
{
    using System.Xml.Serialization;

    /// <summary>
    /// 表示业务组件的类型
    /// </summary>
    [XmlType("bizAssemblyInfo")]
    public class BusinessAssemblyInfo
    {
        /// <summary>
        /// Gets or sets the module name.模块名称
        /// </summary>
        /// <value>The module key.</value>
        [XmlElement("moduleName")]
        [System.Obsolete]
        public string ModuleName { get; set; }

        /// <summary>
        /// Gets or sets the assemblyType.类型
        /// </summary>
        /// <value>The assemblyType.</value>
        [XmlElement("assemblyType")]
        public AssemblyType AssemblyType { get; set; }
    }
}
