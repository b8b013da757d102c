/*
 * Marks a class, method, property or interface as generated, with an optional Type string set by
 * name. It is allowed once per member and is not inherited.
 */
namespace VALRELIO.Runtime.Core.Loaders
{
    using System;

    /// <summary>
    /// 生成的类型 GTP生成出来的实现
    /// 这个是用于标注类，方法，属性运行时是通过model生成出来的，暂时可以承载type类型
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Interface,Inherited=false,AllowMultiple=false)]
    public class GeneratedAttribute : Attribute
    {
        public GeneratedAttribute()
        {
        }

        /// <summary>
        /// 类型
        /// </summary>
        public string Type { get; set; }
    }
}
