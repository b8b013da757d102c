/*
 * Implements metadata lookup by forwarding each call to the Container that subclasses supply,
 * adding logging and typed access on top. Lookups come in pairs: the Try methods return null or
 * default when an object is missing, and the Get methods call them and turn that into a
 * VALRELIOMetadataException. Model tree queries go instead to a manager taken from the shared
 * serializer registration and cached on the instance.
 */
namespace VALRELIO.Runtime.Metadata.Engine
{
    using System;
    using System.Xml;
    using VALRELIO.Runtime.Common.Logging;
    using VALRELIO.Runtime.Metadata.Engine.Containers;
    using VALRELIO.Runtime.Metadata.Model;
    using VALRELIO.Runtime.Metadata.ModelTree;
    using static VALRELIO.Runtime.Metadata.Utils.SerializerRegisterInformations;

    /// <summary>
    /// 抽象的元数据引擎，基本的元数据引擎由容器组成，本类定义了转发顺序
    /// </summary>
    public abstract class AbstractMetadataEngine : IMetadataEngine2, IMetadataEngine, IModelTreeManager
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<AbstractMetadataEngine>();

        #region Constructor / Destructor
        private IModelTreeManager _modelTreeManager;

        /// <summary>
        ///  是否为设计界面下打开的元数据，默认值为false
        /// </summary>
        public abstract bool DesignMode { get; }

        /// <summary>
        /// 元数据容器
        /// </summary>
        protected abstract IMetadataContainer Container { get; }

        /// <summary>
        /// 模型树管理器
        /// </summary>
        protected IModelTreeManager ModelTreeManager
        {
            get
            {

                // Double-checked lazy fetch under the instance lock. If the registration yields
                // null, the field stays null and the fetch is retried on every access.
                if (this._modelTreeManager == null)
                {
                    lock (this)
                    {
                        if (this._modelTreeManager == null)
                        {
                            this._modelTreeManager = SerializerRegisterInformation.ModelTreeManager;

                        }
                    }
                }

                return this._modelTreeManager;
            }
        }

        /// <summary>
        /// 开关，如果设置为false时，不会发送通知消息
        /// </summary>
        public virtual bool NotifyEnabled { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        protected AbstractMetadataEngine()
        {
        }
        #endregion

        /// <summary>
        /// 获取模型树的节点数据
        /// </summary>
        /// <param name="treeId">树ID</param>
        /// <param name="parentFullName">代码中的父节点过滤条件</param>
        /// <param name="recursiveLevel">遍历的层级,默认为1即向下遍历一层</param>
        /// <returns></returns>
        IModelTreeNode[] IModelTreeManager.GetTreeNode(string treeId, string parentFullName, int recursiveLevel)
        {
            // With no model tree manager available, the query yields null instead of throwing.
            if (this.ModelTreeManager == null)
            {
                return null;
            }

            return this.ModelTreeManager.GetTreeNode(treeId, parentFullName, recursiveLevel);
        }

        /// <summary>
        /// 查看是否可以获取指定的元数据
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public bool HasObject(string fullName)
        {
            return Container.HasObject(fullName);
        }

        /// <summary>
        /// 尝试获取元数据，如果不存在返回null
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public IRootMetadataObject TryGetObject(string fullName)
        {
            // A null result from the container is logged at error level here, so both TryGetObject
            // overloads and GetObject log a miss.
            var metaObject = Container.GetObject(fullName);
            if (metaObject == null)
            {
                logger.WriteTraceLog(LogLevel.Error, string.Format("未找到给定的元数据文件[{0}],或元数据文件格式不正确",fullName));
            }
            return metaObject;
        }

        /// <summary>
        /// 获取元数据，如果不存在抛出异常
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public IRootMetadataObject GetObject(string fullName)
        {
            var metaObject = TryGetObject(fullName);
            if (metaObject == null)
            {
                // Because TryGetObject already logged the miss, a missing object is both logged
                // and thrown as METADATA_NOT_EXIST with the name as argument.
                throw new VALRELIOMetadataException(
                MetadataErrorCode.METADATA_NOT_EXIST, new object[] { fullName });
            }

            return metaObject;
        }

        /// <summary>
        /// 尝试获取元数据，如果不存在返回null
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public T TryGetObject<T>(string fullName) where T : IRootMetadataObject
        {
            var metaObject = TryGetObject(fullName);
            if (metaObject == null)
            {
                return default(T);
            }

            // An object that exists but is not a T also yields default, with no log entry for the
            // mismatch, unlike GetObject<T>.
            if (metaObject is T)
            {
                return (T)metaObject;
            }

            return default(T);
        }

        /// <summary>
        /// 获取元数据，如果不存在抛出异常
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public T GetObject<T>(string fullName) where T : IRootMetadataObject
        {
            // A missing name throws METADATA_NOT_EXIST from GetObject before any cast is tried.
            IRootMetadataObject metaObject = this.GetObject(fullName);

            try
            {
                // The cast is the type check. A mismatch is logged with the expected and actual
                // type names and rethrown as METADATA_TYPE_ERROR, wrapping the cast exception.
                return (T)metaObject;
            }
            catch (System.InvalidCastException e)
            {
                logger.WriteTraceLog(LogLevel.Error, string.Format("目标元数据类型与取到的元数据类型不匹配，元数据名称:{0}。期望类型为：{1}。实际类型为{2}",fullName, typeof(T).FullName, metaObject.GetType().FullName));
                throw new VALRELIOMetadataException(
                    e,
                    MetadataErrorCode.METADATA_TYPE_ERROR, new object[] { fullName, typeof(T).FullName, metaObject.GetType().FullName });
            }

        }

        /// <summary>
        /// 获取所有元数据对象的完整名称
        /// </summary>
        /// <returns></returns>
        public string[] GetFullNames()
        {
            // Names come from the container as is; any merging or deduplication is done by the
            // container.
            return Container.GetFullNames();
        }

        /// <summary>
        /// 获取指定类型所有元数据对象的完整名称
        /// </summary>
        /// <returns></returns>
        public string[] GetFullNames(RootObjectType objectType)
        {
            return Container.GetFullNames(objectType);
        }

        /// <summary>
        /// 按类型遍历元数据
        /// </summary>
        /// <param name="visitAction">元数据访问方法，返回false时中止遍历</param>
        public virtual void VisitObjects(MetadataVisitAction visitAction)
        {
            // Virtual so a subclass can replace the traversal; by default, ordering and cancel
            // handling are whatever the container implements.
            Container.VisitObjects(visitAction);
        }

        /// <summary>
        /// 按类型遍历元数据
        /// </summary>
        /// <param name="visitAction">元数据访问方法，返回false时中止遍历</param>
        public virtual void VisitObjects(MetadataVisitAction visitAction, RootObjectType objectType)
        {
            Container.VisitObjects(visitAction, objectType);
        }

        /// <summary>
        /// 尝试获取元数据XML文档
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public XmlDocument TryGetObjectDocument(string fullName)
        {
            // Unlike TryGetObject, a missing document is returned as null without logging.
            return Container.GetObjectDocument(fullName);
        }
    }
}
