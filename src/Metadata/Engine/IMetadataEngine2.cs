using System.Xml;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.Metadata.Engine
{
    /// <summary>
    /// 提供新接口
    /// </summary>
    public interface IMetadataEngine2 : IMetadataEngine
    {
        /// <summary>
        /// 尝试根据meta file名称获取元数据对象XML。如果不存在返回null.
        /// </summary>
        /// <param name="fullName">元数据对象的名称</param>
        /// <returns>元数据对象XML</returns>
        XmlDocument TryGetObjectDocument(string fullName);
    }
}
