namespace VALRELIO.Runtime.Core.Loaders
{
    using System;

    /// <summary>
    /// 扩展属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false, AllowMultiple = false)]
    public class BusinessAttribute : Attribute
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="fullName">元数据名称</param>
        /// <param name="metadataName">运行时类型</param>
        public BusinessAttribute(string fullName, MetadataRuntimeType metadataName)
        {
            // The fullName argument becomes MetadataName and the second argument becomes
            // RuntimeType, whatever their parameter names suggest.
            this.MetadataName = fullName;
            this.RuntimeType = metadataName;
        }

        /// <summary>
        /// 元数据名称
        /// </summary>
        public string MetadataName { get; set; }

        /// <summary>
        /// 运行时类型
        /// </summary>
        public MetadataRuntimeType RuntimeType { get; set; }
    }
}
