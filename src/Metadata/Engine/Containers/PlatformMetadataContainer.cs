/*
 * Serves metadata objects deserialized from manifest resources embedded in the assembly of the
 * shared serializer registration object. Setting Engine triggers LoadObjects, which clears both
 * indexes and, when an engine is present, deserializes each matching resource, binds it to the
 * engine and indexes it. Objects are held in a dictionary from full name to metadata pair,
 * compared without regard to case, and in lists grouped by root object type. Lookups and name
 * listings read these two indexes.
 */
namespace VALRELIO.Runtime.Metadata.Engine.Containers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using VALRELIO.Runtime.Common.Logging;
    using VALRELIO.Runtime.Metadata.Engine.Serialization;
    using VALRELIO.Runtime.Metadata.Model;
    using static VALRELIO.Runtime.Metadata.Utils.SerializerRegisterInformations;

    /// <summary>
    /// 平台带的元数据存储器
    /// </summary>
    internal class PlatformMetadataContainer : IMetadataContainer, IMetadataEngineAware
    {
        /// <summary>
        /// 平台元数据的命名空间
        /// </summary>
        private const string PLATFORM_METADATA_NAMESPACE = "VALRELIO.Runtime.Metadata";

        private Dictionary<string, MetadataPair> _rootObjects;
        /// <summary>
        /// A second index over the same objects, grouped by type so GetFullNames(type) needs no
        /// scan of all pairs.
        /// </summary>
        private Dictionary<RootObjectType, IList<IRootMetadataObject>> _objectsByType;
        private IMetadataEngine _engine;
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<PlatformMetadataContainer>();

        /// <summary>
        /// 获取所属的元数据引擎
        /// </summary>
        public IMetadataEngine Engine
        {
            get { return _engine; }
            set
            {
                // Every assignment reloads, even of the same engine, and assigning null leaves the
                // container empty.
                _engine = value;
                this.LoadObjects();
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public PlatformMetadataContainer()
        {
            this._rootObjects = new Dictionary<string, MetadataPair>(StringComparer.OrdinalIgnoreCase);
            this._objectsByType = new Dictionary<RootObjectType, IList<IRootMetadataObject>>();
        }

        /// <summary>
        /// 加载嵌入的平台元数据
        /// </summary>
        public void LoadObjects()
        {
            // Both indexes are cleared before the engine check, so a call with no engine empties
            // the container.
            this._rootObjects.Clear();
            this._objectsByType.Clear();

            if (this.Engine == null)
            {
                return;
            }

            MetadataSerializer metadataSerializer = MetadataSerializer.Instance;

            // Resources are read from the assembly that defines the registration object's runtime
            // type.
            Assembly assembly = SerializerRegisterInformation.GetType().Assembly;
            var resourceNames = assembly.GetManifestResourceNames();
            foreach (var resourceName in resourceNames)
            {
                // The namespace text is removed first and the rest is tested with an ordinal,
                // case-sensitive Contains. A remainder holding ".metadata." matches; one holding
                // only ".Metadata." does not.
                if (resourceName.Replace(PLATFORM_METADATA_NAMESPACE, string.Empty).Contains(".metadata."))
                {
                    var fullName = RootObjectTypeHelper.GetRootObjectFullName(resourceName);
                    // Any ".InternalMetadata" text in the derived name is dropped, so such a
                    // resource is registered under the shorter name.
                    fullName = fullName.Replace(".InternalMetadata", "");
                    var objectType =
                        RootObjectTypeHelper.GetRootObjectType(resourceName);
                    var stream = assembly.GetManifestResourceStream(resourceName);
                    var metadataPair = metadataSerializer.Deserialize(stream, fullName,
                                                                              objectType, this.Engine);
                    // The engine is set and AfterLoad is run before indexing, so every indexed
                    // object is already bound to the engine.
                    metadataPair.SetEngine(this.Engine);
                    metadataPair.AfterLoad();
                    this.InnerLoadObject(metadataPair);
                }
            }
        }

        private void InnerLoadObject(MetadataPair pair)
        {
            if (pair == null)
            {
                return;
            }

            var rootObject = pair.MetadataObject;
            // Dictionary.Add throws when another object already uses the same full name in any
            // letter case, which stops LoadObjects at that resource.
            this._rootObjects.Add(rootObject.FullName, pair);

            IList<IRootMetadataObject> metadatas;
            // A type seen for the first time gets a new list, created on demand.
            this._objectsByType.TryGetValue(rootObject.ObjectType, out metadatas);
            if (metadatas == null)
            {
                metadatas = new List<IRootMetadataObject>();
                this._objectsByType.Add(rootObject.ObjectType, metadatas);
            }

            // An object already in its type list is logged at trace level and not added twice.
            if (metadatas.Contains(rootObject))
            {
                logger.WriteTraceLog(LogLevel.Trace, string.Format("引擎中已存在要加入的元数据对象:[{0}]", rootObject.FullName));
                return;
            }

            metadatas.Add(rootObject);
            logger.WriteTraceLog(LogLevel.Debug, string.Format("元数据对象[{0}]加入到引擎中", rootObject.FullName));
        }

        /// <summary>
        /// 指定fullname的元数据对象是否已经存在
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public bool HasObject(string fullName)
        {
            // Matching ignores case because of the dictionary's comparer.
            return this._rootObjects.ContainsKey(fullName);
        }

        /// <summary>
        /// 获取指定的元数据对象
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public IRootMetadataObject GetObject(string fullName)
        {
            MetadataPair metadataPair;
            if (this._rootObjects.TryGetValue(fullName, out metadataPair))
            {
                return metadataPair.MetadataObject;
            }
            return null;
        }

        /// <summary>
        /// 获取指定元数据的原始内容
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public XmlDocument GetObjectDocument(string fullName)
        {
            MetadataPair metadataPair;
            if (this._rootObjects.TryGetValue(fullName, out metadataPair))
            {
                return metadataPair.Document;
            }

            return null;
        }

        /// <summary>
        /// 获取所有元数据对象的完整名称
        /// </summary>
        /// <returns></returns>
        public string[] GetFullNames()
        {
            // Names are read from the stored objects, in the dictionary's enumeration order.
            return (from pair in this._rootObjects.Values
                    select pair.MetadataObject.FullName).ToArray();
        }

        /// <summary>
        /// 获取指定类型所有元数据对象的完整名称
        /// </summary>
        /// <returns></returns>
        public string[] GetFullNames(RootObjectType objectType)
        {
            IList<IRootMetadataObject> result;
            // A type with no loaded objects yields an empty array, not null.
            if (this._objectsByType.TryGetValue(objectType, out result) && (result != null))
            {
                return (from rootObject in result
                        select rootObject.FullName).ToArray();
            }

            return new string[] { };
        }

        /// <summary>
        /// 刷新元数据对象
        /// </summary>
        /// <param name="fullName"></param>
        public void RefreshObject(string fullName)
        {
        }

        /// <summary>
        /// 刷新容器
        /// </summary>
        /// <returns></returns>
        public void Refresh()
        {
        }

        /// <summary>
        /// 按类型遍历元数据
        /// </summary>
        /// <param name="visitAction">元数据访问方法，返回false时中止遍历</param>
        public void VisitObjects(MetadataVisitAction visitAction)
        {
        }

        /// <summary>
        /// 按类型遍历元数据
        /// </summary>
        /// <param name="visitAction">元数据访问方法，返回false时中止遍历</param>
        public void VisitObjects(MetadataVisitAction visitAction, RootObjectType objectType)
        {
        }
    }
}
