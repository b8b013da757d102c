/*
 * Attaches one service version string to a class or interface. The value is fixed by the
 * constructor, read-only afterwards, and not inherited by derived types.
 */
namespace VALRELIO.Runtime.Core.Loaders
{
    using System;

    /// <summary>
    /// 版本信息.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class|AttributeTargets.Interface, Inherited = false, AllowMultiple = false)]
    public class VersionAttribute : Attribute
    {
        /// <summary>
        /// 服务版本
        /// </summary>
        /// <param name="version">服务版本</param>
        public VersionAttribute(string version)
        {
            ServiceVersion = version;
        }

        /// <summary>
        /// 服务版本
        /// </summary>
        public string ServiceVersion { get; private set; }
    }
}
