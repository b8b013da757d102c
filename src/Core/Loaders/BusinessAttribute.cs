/*
 * Marks a class or interface with a metadata name and a runtime type. Both are set through the
 * constructor and remain writable afterwards. The attribute may appear at most once per type and
 * is not inherited by subclasses.
 */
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
        /// <param name="metadataName">元数据名称</param>
        /// <param name="runtimeType">运行时类型</param>
        public BusinessAttribute(string metadataName, MetadataRuntimeType runtimeType)
        {
            this.MetadataName = metadataName;
            this.RuntimeType = runtimeType;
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
