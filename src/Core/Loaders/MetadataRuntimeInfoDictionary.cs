/*
 * Maps metadata names to their MetadataRuntimeInfo and creates an entry the first time a name is
 * registered. Both Add overloads fetch or create the entry through GetValue and then delegate to
 * it. Every lookup calls GetValue without creation and yields null for an unknown name. Names are
 * compared case-sensitively through RuntimeClassInfoKey, and a null name throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.Core.Loaders
{
    class MetadataRuntimeInfoDictionary
    {
        private ConcurrentDictionary<RuntimeClassInfoKey, MetadataRuntimeInfo> _metadataRuntimeMappings;
        private ReaderWriterLockSlim _lockSlim;
        public MetadataRuntimeInfoDictionary()
        {
            // The initial capacity of 10000 entries reduces resizing while many names are
            // registered; the concurrency level follows the processor count.
            _metadataRuntimeMappings = new ConcurrentDictionary<RuntimeClassInfoKey, MetadataRuntimeInfo>(Environment.ProcessorCount, 10000);
            _lockSlim = new ReaderWriterLockSlim();
        }

        /// <summary>
        /// These expose the reader-writer lock to callers: each Enter must be paired with the
        /// matching Exit on the same thread, and no member of this class takes the lock itself.
        /// </summary>
        public void EnterReadLock()
        {
            _lockSlim.EnterReadLock();
        }
        public void ExitReadLock()
        {
            _lockSlim.ExitReadLock();
        }
        public void EnterWriteLock()
        {
            _lockSlim.EnterWriteLock();
        }
        public void ExitWriteLock()
        {
            _lockSlim.ExitWriteLock();
        }

        public IEnumerable<MetadataRuntimeInfo>GetAllRuntimeMetadataInfos()
        {
            // A snapshot of the values, taken when it is called.
            return _metadataRuntimeMappings.Values;
        }

        public MetadataRuntimeInfo GetRuntimeInfo(string metadataName)
        {
            MetadataRuntimeInfo info;
            GetValue(metadataName, out info, false);
            return info;
        }

        /// <summary>
        /// Returns true only when this call created the entry; a found entry or a lookup without
        /// creation returns false, with info null for an unknown name. The second check inside the
        /// lock makes two threads adding the same new name share one MetadataRuntimeInfo, whose own
        /// lock then orders their registrations.
        /// </summary>
        private bool GetValue(string metadataName, out MetadataRuntimeInfo info, bool createIfNotExisted = true)
        {
            if (metadataName == null)
            {
                throw new VALRELIORuntimeException(RuntimeErrorCode.INVALID_METADATA_NAME, "(null)");
            }

            RuntimeClassInfoKey key = new RuntimeClassInfoKey(metadataName);

            // Reads are not locked, which the concurrent dictionary allows, but creation is.
            if (!_metadataRuntimeMappings.TryGetValue(key, out info))
            {
                if (createIfNotExisted)
                {
                    //带锁新建
                    lock (this)
                    {                        
                        if (!_metadataRuntimeMappings.TryGetValue(key, out info))
                        {
                            info = new MetadataRuntimeInfo(metadataName);
                            _metadataRuntimeMappings.TryAdd(key, info);
                            return true;
                        }
                    } 
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// 添加了或者获取了
        /// </summary>
        /// <param name="metadataName"></param>
        /// <returns></returns>
        public void Add(string metadataName, LoadFolder folder, Type type, MetadataRuntimeType metadataRuntimeType, Dependency dependency)
        {
            MetadataRuntimeInfo info;
            GetValue(metadataName, out info, true);

            info.AddRuntimeType(metadataRuntimeType, folder, type, dependency);
        }

        public void Add(string metadataName, LoadFolder folder, MetadataLoader resourceLoader, Dependency dependency)
        {
            MetadataRuntimeInfo info;
            GetValue(metadataName, out info, true);

            info.SetMetadataLoader(folder, resourceLoader, dependency);
        }

        /// <summary>
        /// Null means either an unknown name or no type of that kind in any folder.
        /// </summary>
        public Type GetRuntimeClass(string metadataName, MetadataRuntimeType metadataRuntimeType)
        {
            MetadataRuntimeInfo info;
            GetValue(metadataName, out info, false);
            if (info == null)
            {
                return null;
            }

            return info.GetRuntimeType(metadataRuntimeType);
        }        

        /// <summary>
        /// 获取与之元数据关联的流。
        /// 如果有同名元数据属于不同目录，以用户目录为准。
        /// </summary>
        /// <param name="metadataName"></param>
        /// <returns></returns>
        public System.IO.Stream GetStream(string metadataName)
        {
            MetadataRuntimeInfo info;
            GetValue(metadataName, out info, false);
            if (info == null)
            {
                return null;
            }

            return info.GetStream();
        }

        /// <summary>
        /// Unlike the one-argument overload, only the given folder is consulted.
        /// </summary>
        public System.IO.Stream GetStream(string metadataName, LoadFolder folder)
        {
            MetadataRuntimeInfo info;
            GetValue(metadataName, out info, false);
            if (info == null)
            {
                return null;
            }

            return info.GetStream(folder);
        }

        /// <summary>
        /// Removes every entry; MetadataRuntimeInfo objects already handed out keep their
        /// registrations.
        /// </summary>
        public void Clear()
        {
            _metadataRuntimeMappings.Clear();
        }
    }
}
