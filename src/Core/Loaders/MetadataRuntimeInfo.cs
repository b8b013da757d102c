/*
 * Keeps everything registered under one metadata name as a linked chain of per-folder nodes,
 * headed by a node for the User folder, with other folders appended in the order they first
 * register. Each node holds runtime types keyed by kind, one metadata loader and a set of
 * dependencies. AddRuntimeType and SetMetadataLoader lock this object and walk the chain to the
 * node for the given folder, appending it when missing. Lookups start at the head and return the
 * first hit, so User registrations shadow those of other folders.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Metadata.Engine;

using System.IO;

namespace VALRELIO.Runtime.Core.Loaders
{
    class MetadataRuntimeInfo
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MetadataRuntimeInfo"/> class.
        /// </summary>
        /// <param name="metadataName">Name of the metadata.</param>
        public MetadataRuntimeInfo(string metadataName)
        {
            _metadataName = metadataName;
            // The head node exists before any registration and is never replaced, so the public
            // members can always delegate to it.
            _first = new MetadataRuntimeItemInfo(this, LoadFolder.User);
        }

        #endregion

        #region IMetadataRuntimeInfo Members

        private string _metadataName;
        private MetadataRuntimeItemInfo _first;
        private static IGTPLog logger = VALRELIOLogManager.GetLogger<MetadataRuntimeInfo>();

        public string MetadataName
        {
            get { return _metadataName; }
        }

        #region MetadataRuntimeItemInfo

        /// <summary>
        /// One folder's share of a name's registrations; Next links to the node of another folder.
        /// </summary>
        class MetadataRuntimeItemInfo
        {
            #region Constructor

            /// <summary>
            /// Initializes a new instance of the <see cref="MetadataRuntimeItemInfo"/> class.
            /// </summary>
            internal MetadataRuntimeItemInfo(MetadataRuntimeInfo owner, LoadFolder folder)
            {
                _owner = owner;
                _folder = folder;

                _types = new SortedList<MetadataRuntimeType, Type>();
                _dependencys = new HashSet<Dependency>();
            }
            #endregion

            #region LoadFolder
            private LoadFolder _folder;
            private MetadataRuntimeInfo _owner;
            #endregion

            #region GetRuntimeType

            /// <summary>
            /// At most one type per kind in each folder; the same kind in two folders lives in two
            /// nodes.
            /// </summary>
            private SortedList<MetadataRuntimeType, Type> _types;
            private HashSet<Dependency> _dependencys;
            private MetadataLoader _metadataLoader;
            /// <summary>
            /// 获取运行期类型
            /// </summary>
            /// <param name="key"></param>
            /// <returns></returns>
            public Type GetRuntimeType(MetadataRuntimeType key)
            {
                // If Entity is only in a later folder's node, a User node without it forwards the
                // call and the later type is returned; past the last node the result is null.
                Type type;
                if (_types.TryGetValue(key, out type))
                {
                    return type;
                }
                else if(_next != null)
                {
                    return _next.GetRuntimeType(key);
                }

                return null;
            }

            private MetadataRuntimeItemInfo _next;
            public MetadataRuntimeItemInfo Next
            {
                get { return _next; }
                set { _next = value; }
            }

            #endregion

            /// <summary>
            /// Registers here when the folder matches, otherwise forwards along the chain; a second
            /// type of the same kind in the same folder throws, naming both types.
            /// </summary>
            public void AddRuntimeType(MetadataRuntimeType key, LoadFolder folder, Type type, Dependency dependency)
            {
                DoAction(folder,
                    () =>
                    {
                        logger.WriteTraceLog(LogLevel.Use,
                            m => m("注册运行期类型: {0}, 所属目录:{1},  所属分类：{2}", type.AssemblyQualifiedName, folder, key));

                        if (_types.ContainsKey(key))
                        {
                            throw new Metadata.Engine.VALRELIOMetadataException("000020", _owner._metadataName,
                                folder, key, _types[key].AssemblyQualifiedName, type.AssemblyQualifiedName);
                        }
                        _types.Add(key, type);

                        AddDependency(dependency);
                    },
                    (info) =>
                    {
                        info.AddRuntimeType(key, folder, type, dependency);
                    });
            }

            /// <summary>
            /// In one folder a higher-priority loader replaces the current one, a lower one is
            /// ignored and an equal one throws; e.g. an embedded resource (5) then a disk file (10)
            /// keeps the file, while two disk files throw. A null loader changes no loader.
            /// </summary>
            public void SetMetadataLoader(LoadFolder folder, MetadataLoader loader, Dependency dependency)
            {
                DoAction(folder,
                    () =>
                    {
                        // Registrations for one name take turns under the lock of MetadataRuntimeInfo.
                        if (_metadataLoader == null && loader != null)
                        {
                            logger.WriteTraceLog(LogLevel.Use, m => m("注册元数据: {0}, 元数据来源: {1}, 所属目录:{2}", _owner._metadataName, loader.ResourceType, folder));
                            _metadataLoader = loader;
                        }
                        else if (loader != null)
                        {
                            if (_metadataLoader.Priority < loader.Priority)
                            {
                                logger.WriteTraceLog(LogLevel.Use, m => m("覆盖元数据: {0}, 元数据来源: {1}, 所属目录:{2}", _owner._metadataName, loader.ResourceType, folder));
                                _metadataLoader = loader;
                            }
                            else if (_metadataLoader.Priority == loader.Priority)
                            {
                                //要求检测到重复定义元数据源便引发异常
                                throw new Metadata.Engine.VALRELIOMetadataException("000021",
                                    _metadataLoader.ResourceType, _owner._metadataName);
                            }
                        }

                        // The dependency is recorded even when the loader was ignored.
                        AddDependency(dependency);
                    },
                    (info) =>
                    {
                        info.SetMetadataLoader(folder, loader, dependency);
                    });
            }

            private void AddDependency(Dependency dependency)
            {
                _dependencys.Add(dependency);
            }

            /// <summary>
            /// E.g. registering for User, then a second folder, then a third gives User, second,
            /// third; a later call for the second folder stops at its existing node, and a fourth
            /// folder is appended after the third.
            /// </summary>
            private void DoAction(LoadFolder folder, Action trueAction, Action<MetadataRuntimeItemInfo> falseAction)
            {
                //找到入口位置，并把监视器指向此位置
                //这里实际上链表的中间的某个位置开始插入元数据
                //这样实现主要是为了天然集成UserMetadata和SysMetadata二级缓存
                if (folder == _folder)
                {
                    trueAction();
                }
                else
                {
                    if (_next == null)
                    {
                        _next = new MetadataRuntimeItemInfo(_owner, folder);
                    }

                    falseAction(_next);
                }
            }

            #region GetStream
            /// <summary>
            /// 获取元数据流
            /// </summary>
            /// <returns></returns>
            public Stream GetStream()
            {
                // Returns the first non-null stream from this node onward, so a loader whose
                // stream is null lets the next folder's loader answer.
                Stream stream = null;

                //由上一级监视器进行连接
                if (_metadataLoader != null)
                {
                    stream = _metadataLoader.GetStream();
                }

                //再由本监视器进行连接
                if (stream == null && _next != null)
                {
                    stream = _next.GetStream();
                }

                return stream;
            }

            /// <summary>
            /// Only the named folder's node is read; when it has no loader the result is null even
            /// if another folder has one.
            /// </summary>
            public Stream GetStream(LoadFolder folder)
            {
                Stream stream = null;

                //被指定目录中取流
                if (_folder == folder)
                {
                    if (_metadataLoader != null)
                    {
                        stream = _metadataLoader.GetStream();
                    }
                }
                //再由当前目录监视器开始进行查找
                else if (_next != null)
                {
                    stream = _next.GetStream(folder);
                }

                return stream;
            }

            /// <summary>
            /// Returns the first loader found without opening it, so unlike GetStream it does not
            /// skip a loader whose stream would be null.
            /// </summary>
            public MetadataLoader GetMetadataLoader()
            {
                if (_metadataLoader != null)
                {
                    return _metadataLoader;
                }
                else if (_next != null)
                {
                    return _next.GetMetadataLoader();
                }

                return null;
            }
            #endregion
        }
        #endregion

        public Type GetRuntimeType(MetadataRuntimeType key)
        {
            return _first.GetRuntimeType(key);
        }

        /// <summary>
        /// 获取元数据载入器。
        /// </summary>
        /// <returns></returns>
        public MetadataLoader GetMetadataLoader()
        {
            return _first.GetMetadataLoader();
        }

        /// <summary>
        /// 获取元数据流。
        /// </summary>
        /// <returns></returns>
        public Stream GetStream()
        {
            return _first.GetStream();
        }

        public Stream GetStream(LoadFolder folder)
        {
            return _first.GetStream(folder);
        }
        #endregion

        internal void AddRuntimeType(MetadataRuntimeType key, LoadFolder folder, Type type, Dependency dependency)
        {
            // Assemblies are scanned in parallel, so two of them may register the same name at once.
            lock (this)
            {
                _first.AddRuntimeType(key, folder, type, dependency);
            }
        }

        /// <summary>
        /// Takes the same lock as AddRuntimeType, so type and loader registrations for one name
        /// never interleave.
        /// </summary>
        internal void SetMetadataLoader(LoadFolder folder, MetadataLoader loader, Dependency dependency)
        {
            lock (this)
            {
                _first.SetMetadataLoader(folder, loader, dependency);
            }
        }
    }
}
