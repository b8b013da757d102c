/*
 * Metadata storage that indexes, by name, every runtime metadata item the class loader reports,
 * and deserializes items through their loaders. Reload rebuilds the index by creating entries on
 * parallel workers and eagerly loading, through the base class, the types whose enum value is
 * above 99. The remaining items are deserialized on demand through InnerGetObjectPair. The query
 * methods read the concurrent dictionary directly, without taking the rebuild lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Engine.Serialization;
using System.Linq;
namespace VALRELIO.Runtime.Metadata.Engine.Storages
{
    [System.Diagnostics.DebuggerDisplay("Count : {_storageHash.Count}")]
    internal class RuntimeMetadataStorage : AbstractMetadataStorage
    {
        /// <summary>
        /// Root object types whose enum value is above this threshold are loaded during
        /// initialization; values up to 99 wait until they are first requested.
        /// </summary>
        private const int LAZY_LOAD_ENUM_MASK = 99;
        private readonly MetadataSerializer _serializer = MetadataSerializer.Instance;
        private readonly IDictionary<string, RuntimeMetadataStorageInfo> _storageHash;
        private static IGTPLog logger = VALRELIOLogManager.GetLogger<RuntimeMetadataStorage>();

        public RuntimeMetadataStorage()
        {
            // Ordinal, case-insensitive keys: two names that differ only in case count as the same
            // entry, and the second Add during initialization throws. Concurrent, so the reads that
            // the parallel workers make while others add are safe.
            _storageHash = new ConcurrentDictionary<string, RuntimeMetadataStorageInfo>(
                           StringComparer.OrdinalIgnoreCase);
        }

        private void Initialize()
        {
            // The table is emptied under the lock, so two reloads cannot mix their entries. A
            // reader on another thread can still see an empty or partly filled storage meanwhile.
            lock (_storageHash)
            {
                _storageHash.Clear();
                // A snapshot array of the reported items, so the parallel loop works on a fixed
                // list.
                MetadataRuntimeInfo[] informations = BusinessClassLoader.GetAllRuntimeMetadataInfos().ToArray();
                var begin = logger.BeginWriteTraceLog(LogLevel.Trace, "Storage开始初始化");
                try
                {
                    var paralledLockObject = new Object();
                    // Entries are built in parallel, and every Add goes through the shared lock
                    // object below.
                    ParallelUtils.ParallelAndWaitAll(informations, (info) =>
                        {
                            MetadataLoader loader = info.GetMetadataLoader();
                            // Items without a loader get no entry, so HasObject returns false for
                            // them.
                            if (loader == null)
                            {
                                return;
                            }
                            RootObjectType type = loader.RootObjectType;
                            String fullName = info.MetadataName;
                            var storageInfo = new RuntimeMetadataStorageInfo
                                       {
                                           MetadataType = type,
                                           MetadataFullName = fullName,
                                           Loader = loader,
                                       };
                            lock (paralledLockObject)
                            {
                                _storageHash.Add(fullName, storageInfo);
                            }

                            // Example: a type whose value is 100 is loaded here on the worker
                            // thread, after its entry is already in the table.
                            if ((int)(loader.RootObjectType) > LAZY_LOAD_ENUM_MASK)
                            {
                                base.GetObjectPair(fullName);
                            }
                        }, (MetadataRuntimeInfo inf) =>
                        {
                            return String.Format("开始异步加载元数据:{0}", inf.MetadataName);
                        });
                }
                finally
                {
                    // The end of the trace group is written whether or not the loop throws.
                    logger.EndWriteTraceLog(begin, LogLevel.Trace, "Storage结束初始化");
                }
            }
        }

        public override void Reload()
        {
            Initialize();
        }

        public override String[] GetFullNames()
        {
            // The order follows the dictionary's enumeration, not the load order.
            return _storageHash.Values.Select((info) =>
                                        info.MetadataFullName).ToArray();
        }

        public override String[] GetFullNames(RootObjectType objectType)
        {
            return _storageHash.Values.Where(info => info.MetadataType == objectType).Select((info) =>
                                       info.MetadataFullName).ToArray();
        }

        public override bool HasObject(string fullName)
        {
            return _storageHash.ContainsKey(fullName);
        }

        protected override MetadataPair InnerGetObjectPair(string fullName)
        {
            // The indexer throws KeyNotFoundException for a name that is not in the table.
            RuntimeMetadataStorageInfo info = _storageHash[fullName];
            RootObjectType type = info.MetadataType;
            // The stream is disposed once deserialization returns or throws.
            using (var stream = info.Loader.GetStream())
            {
                return _serializer.Deserialize(stream, fullName, type, Engine);
            }
        }

        #region StorageInfo
        public override MetadataStorageInfo GetStorageInfo(string metadataFullName)
        {
            RuntimeMetadataStorageInfo info;
            // Unknown names give null instead of throwing, unlike InnerGetObjectPair.
            if (_storageHash.TryGetValue(metadataFullName, out info))
            {
                return info;
            }
            return null;
        }

        public override MetadataStorageInfo[] StorageInfo
        {
            // Returns a copied array, so a later reload does not change what the caller holds.
            get { return _storageHash.Values.ToArray(); }
        }
        #endregion
    }

    /// <summary>
    /// MetadataStorageInfo 元数据存储对象
    /// </summary>
    internal class RuntimeMetadataStorageInfo : MetadataStorageInfo
    {
        /// <summary>
        /// 加载器对象
        /// </summary>
        public MetadataLoader Loader
        {
            get;
            set;
        }
    }
}
