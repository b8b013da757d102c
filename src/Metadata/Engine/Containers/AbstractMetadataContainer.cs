namespace VALRELIO.Runtime.Metadata.Engine.Containers
{
    using System.Xml;
    using VALRELIO.Runtime.Common.Logging;
    using VALRELIO.Runtime.Metadata.Engine.Storages;
    using VALRELIO.Runtime.Metadata.Model;

    /// <summary>
    /// 抽象元数据容器，基本容器是基于内存中的列表
    /// </summary>
    public abstract class AbstractMetadataContainer : IMetadataContainer, IMetadataEngineAware
    {
        private IMetadataEngine _engine;

        /// <summary>
        /// 默认的构造函数
        /// </summary>
        protected AbstractMetadataContainer()
        {
        }

        /// <summary>
        /// 存储
        /// </summary>
        protected abstract IMetadataStorage Storage { get; }

        /// <summary>
        /// 所属的引擎对象
        /// </summary>
        public virtual IMetadataEngine Engine
        {
            get { return _engine; }
            // Setting the engine also passes it to the storage. Storage must therefore already
            // exist when Engine is assigned, including when it is assigned to null.
            set
            {
                _engine = value;
                this.Storage.Engine = value;
            }
        }

        /// <summary>
        /// 查看是否可以获取指定的元数据
        /// </summary>
        /// <param name="fullName">元数据的完整名称</param>
        /// <returns></returns>
        public virtual bool HasObject(string fullName)
        {
            // HasObject asks only the storage; it does not check whether GetObject would actually
            // succeed.
            return Storage.HasObject(fullName);
        }

        /// <summary>
        /// 获取元数据对象
        /// </summary>
        /// <param name="fullName">元数据的完整名称</param>
        /// <returns></returns>
        public abstract IRootMetadataObject GetObject(string fullName);

        /// <summary>
        /// 刷新元数据对象
        /// </summary>
        /// <param name="fullName">元数据的完整名称</param>
        /// <returns></returns>
        public abstract void RefreshObject(string fullName);

        /// <summary>
        /// 刷新容器
        /// </summary>
        /// <returns></returns>
        public abstract void Refresh();

        /// <summary>
        /// 获取所有元数据对象的完整名称
        /// </summary>
        /// <returns></returns>
        public abstract string[] GetFullNames();

        /// <summary>
        /// 获取指定类型所有元数据对象的完整名称
        /// </summary>
        /// <returns></returns>
        public abstract string[] GetFullNames(RootObjectType objectType);

        /// <summary>
        /// 按类型遍历元数据
        /// </summary>
        /// <param name="visitAction">元数据访问方法，返回false时中止遍历</param>
        public abstract void VisitObjects(MetadataVisitAction visitAction);

        /// <summary>
        /// 按类型遍历元数据
        /// </summary>
        /// <param name="visitAction">元数据访问方法，返回false时中止遍历</param>
        public abstract void VisitObjects(MetadataVisitAction visitAction, RootObjectType objectType);

        /// <summary>
        /// 获取指定元数据的原始内容
        /// </summary>
        /// <param name="fullName">元数据的完整名称</param>
        /// <returns></returns>
        public abstract XmlDocument GetObjectDocument(string fullName);
    }
}
