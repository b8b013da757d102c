using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.ModelTree;

namespace VALRELIO.Runtime.Metadata.Engine
{
    /// <summary>
    /// 元数据引擎。
    /// </summary>
    public interface IMetadataEngine : IModelTreeManager
    {
        /// <summary>
        /// 是否已通知
        /// false：未通知
        /// true：已通知
        /// </summary>
        bool NotifyEnabled { get; }

        /// <summary>
        /// 根据meta file名称获取元数据对象。如果不存在同名元数据对象则抛出异常。
        /// </summary>
        /// <typeparam name="T">元数据对象的类型</typeparam>
        /// <param name="fullName">元数据对象的名称</param>
        /// <returns>元数据对象</returns>
        T GetObject<T>(string fullName) where T : IRootMetadataObject;

        /// <summary>
        /// 根据meta file名称获取元数据对象。如果不元数据对象不存在，则返回null.
        /// </summary>
        /// <typeparam name="T">元数据对象的类型</typeparam>
        /// <param name="fullName">元数据对象的名称</param>
        /// <returns>元数据对象</returns>
        T TryGetObject<T>(string fullName) where T : IRootMetadataObject;

        /// <summary>
        /// 根据meta file名称判断元数据是否存在
        /// </summary>
        /// <param name="fullName">元数据FullName</param>
        /// <returns>是否存在</returns>
        bool HasObject(string fullName);

        /// <summary>
        /// 根据meta file名称获取元数据对象。如果不存在同名元数据对象则抛出异常。
        /// </summary>
        /// <param name="fullName">元数据对象的名称</param>
        /// <returns>元数据对象</returns>
        IRootMetadataObject GetObject(string fullName);

        /// <summary>
        /// 根据meta file名称获取元数据对象。如果不元数据对象不存在，则返回null.
        /// </summary>
        /// <param name="fullName">元数据对象的名称</param>
        /// <returns>元数据对象</returns>
        IRootMetadataObject TryGetObject(string fullName);

        /// <summary>
        /// 获取所有元数据的名称。
        /// </summary>
        /// <returns>所有元数据的名称。</returns>
        string[] GetFullNames();

        /// <summary>
        /// 获取指定类型的元数据对象列表。
        /// </summary>
        /// <returns>指定类型的元数据对象列表。</returns>
        string[] GetFullNames(RootObjectType objectType);

        /// <summary>
        /// 访问所有元数据对象
        /// </summary>
        /// <param name="visitAction">访问操作</param>
        void VisitObjects(MetadataVisitAction visitAction);

        /// <summary>
        /// 访问指定类型的元数据对象
        /// </summary>
        /// <param name="visitAction">访问操作</param>
        /// <param name="objectType">元数据类型</param>
        void VisitObjects(MetadataVisitAction visitAction, RootObjectType objectType);

        /// <summary>
        /// 设计模式
        /// </summary>
        bool DesignMode { get; }
    }
}
