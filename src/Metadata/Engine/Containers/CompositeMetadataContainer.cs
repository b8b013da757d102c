/*
 * Combines several metadata containers under case-insensitive string keys and answers each query
 * from them in the order they were added. The base container is added first and, when requested, a
 * PlatformMetadataContainer second, so a name held by both is served from the base. Single-object
 * reads go to the first child whose HasObject is true, while name listings are merged across all
 * children and refreshes are sent to every child. The composite's Engine is handed to children
 * that have none, both when they are added and whenever the composite's Engine is set.
 */
namespace VALRELIO.Runtime.Metadata.Engine.Containers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using VALRELIO.Runtime.Metadata.Model;

    /// <summary>
    /// 组合容器
    /// </summary>
    public class CompositeMetadataContainer : IMetadataContainer, IMetadataEngineAware
    {
        private readonly IMetadataContainer _baseContainer;
        /// <summary>
        /// A list rather than a dictionary, so the insertion order, which decides precedence, is
        /// preserved.
        /// </summary>
        private readonly IList<KeyValuePair<string, IMetadataContainer>> _innerContainers;
        private IMetadataEngine _engine;

        /// <summary>
        /// 基容器
        /// </summary>
        public IMetadataContainer BaseContainer
        {
            get { return this._baseContainer; }
        }

        /// <summary>
        /// 所拥有的资源
        /// </summary>
        protected IList<KeyValuePair<string, IMetadataContainer>> InnerContainers
        {
            get { return this._innerContainers; }
        }

        /// <summary>
        /// 构造函数
        /// 默认将平台容器合并到当前容器上
        /// </summary>
        /// <param name="baseKey">基容器的KEY</param>
        /// <param name="baseContainer">基容器</param>
        /// <param name="includePlatformMetadataContainer"></param>
        public CompositeMetadataContainer(string baseKey, IMetadataContainer baseContainer, bool includePlatformMetadataContainer)
        {
            this._innerContainers = new List<KeyValuePair<string, IMetadataContainer>>();

            this._baseContainer = baseContainer;
            // The composite's Engine is still null here, so a child without an engine is assigned
            // null. For the platform container that load finds no engine and leaves it empty until
            // Engine is set later.
            this.AddContainer(baseKey, baseContainer);

            if (includePlatformMetadataContainer)
            {
                // The platform container's key is its type's full name, so a later container added
                // under that key, in any letter case, is ignored.
                this.AddContainer(typeof (PlatformMetadataContainer).FullName, this.CreatePlatformContainer());
            }
        }

        /// <summary>
        /// 创建平台元数据容器
        /// </summary>
        /// <returns></returns>
        protected virtual IMetadataContainer CreatePlatformContainer()
        {
            return new PlatformMetadataContainer();
        }

        /// <summary>
        /// 加入元数据容器
        /// </summary>
        /// <param name="key"></param>
        /// <param name="container"></param>
        public void AddContainer(string key, IMetadataContainer container)
        {
            // An existing key, compared without regard to case, makes the call a no-op. The first
            // container registered under a key is kept, and the new one is not wired to the
            // engine.
            if (IsContainerExist(key))
            {
                return;
            }
            InnerAddContainer(key, container);

            // Only a child without an engine is given the composite's; a child already tied to
            // another engine keeps it.
            if (container.Engine == null)
            {
                container.Engine = Engine;
            }
        }

        /// <summary>
        /// 加入元数据容器
        /// </summary>
        /// <param name="key"></param>
        /// <param name="container"></param>
        protected virtual void InnerAddContainer(string key, IMetadataContainer container)
        {
            // Iterates over a snapshot so the list can change inside the loop. A subclass calling
            // this directly replaces an entry with the same key, and the replacement moves to the
            // end of the order.
            var items = _innerContainers.ToArray();
            foreach (var i in items)
            {
                if (string.Equals(key, i.Key, StringComparison.OrdinalIgnoreCase))
                {
                    _innerContainers.Remove(i);
                    break;
                }
            }
            _innerContainers.Add(new KeyValuePair<string, IMetadataContainer>(key, container));
        }

        /// <summary>
        /// 移去指定的容器
        /// </summary>
        /// <param name="key"></param>
        public void RemoveContainer(string key)
        {
            var items = _innerContainers.ToArray();
            foreach (var i in items)
            {
                if (string.Equals(key, i.Key, StringComparison.OrdinalIgnoreCase))
                {
                    // The child's engine is cleared only if it is the composite's own, so a child
                    // attached to a different engine keeps it after removal.
                    if (i.Value.Engine == Engine)
                    {
                        i.Value.Engine = null;
                    }

                    _innerContainers.Remove(i);

                    break;
                }
            }
        }

        /// <summary>
        /// 获取指定容器中的元数据完整名称列表
        /// </summary>
        /// <returns></returns>
        public string[] GetFullNames(string containerKey)
        {
            // An unknown key returns an empty array rather than null.
            var result = new string[0];
            var container = GetContainer(containerKey);
            if (container != null)
            {
                result = container.GetFullNames();
            }
            return result;
        }

        private bool IsContainerExist(string containerKey)
        {
            foreach (var item in _innerContainers)
            {
                if (string.Equals(item.Key, containerKey, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private IMetadataContainer GetContainer(string containerKey)
        {
            foreach (var item in _innerContainers)
            {
                if (string.Equals(item.Key, containerKey, StringComparison.OrdinalIgnoreCase))
                {
                    return item.Value;
                }
            }
            return null;
        }

        #region IMetadataContainer Members

        /// <summary>
        /// 所属的引擎对象
        /// </summary>
        public IMetadataEngine Engine
        {
            get { return _engine; }
            set
            {
                // The new engine goes only to children whose Engine is null. A child that already
                // got an earlier engine from this composite keeps that one.
                _engine = value;
                foreach (var item in _innerContainers)
                {
                    if (item.Value.Engine == null)
                    {
                        item.Value.Engine = value;
                    }
                }
            }
        }

        /// <summary>
        /// 查看是否可以获取指定的元数据
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public bool HasObject(string fullName)
        {
            foreach (var item in _innerContainers)
            {
                if (item.Value.HasObject(fullName))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 刷新容器
        /// </summary>
        /// <returns></returns>
        public void Refresh()
        {
            foreach (var item in _innerContainers)
            {
                item.Value.Refresh();
            }
        }

        /// <summary>
        /// 获取元数据对象
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public IRootMetadataObject GetObject(string fullName)
        {
            foreach (var item in _innerContainers)
            {
                // HasObject is asked first, so children lacking the name are skipped and the first
                // match in insertion order wins even if a later child has the same name.
                if (item.Value.HasObject(fullName))
                {
                    return item.Value.GetObject(fullName);
                }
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
            foreach (var item in _innerContainers)
            {
                // Uses the same first-match rule as GetObject, so the object and the document for
                // one name come from the same child.
                if (item.Value.HasObject(fullName))
                {
                    return item.Value.GetObjectDocument(fullName);
                }
            }

            return null;
        }

        /// <summary>
        /// 刷新元数据对象
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public void RefreshObject(string fullName)
        {
            foreach (var item in _innerContainers)
            {
                // Every child is asked to refresh the name, not only the child that serves it.
                item.Value.RefreshObject(fullName);
            }
        }

        /// <summary>
        /// 获取所有元数据对象的完整名称
        /// </summary>
        /// <returns></returns>
        public string[] GetFullNames()
        {
            var result = new string[0];
            foreach (var item in _innerContainers)
            {
                // Union keeps first-seen order and drops duplicates by ordinal, case-sensitive
                // equality, so names differing only in case both appear. For example, {a, b} then
                // {b, c} gives {a, b, c}.
                result =
                    result.Union(item.Value.GetFullNames())
                    .Distinct().ToArray();
            }

            return result;
        }

        /// <summary>
        /// 获取指定类型所有元数据对象的完整名称
        /// </summary>
        /// <returns></returns>
        public string[] GetFullNames(RootObjectType objectType)
        {
            var result = new string[0];
            foreach (var item in _innerContainers)
            {
                result =
                    result.Union(item.Value.GetFullNames(objectType))
                    .Distinct().ToArray();
            }

            return result;
        }

        /// <summary>
        /// 按类型遍历元数据
        /// </summary>
        /// <param name="visitAction">元数据访问方法，返回false时中止遍历</param>
        public void VisitObjects(MetadataVisitAction visitAction)
        {
            // Each child is visited in turn. A visitor that cancels also stops the later children.
            bool cancelled = false;
            foreach (var item in _innerContainers)
            {
                // The flag takes the cancel value after each visitor call, so it holds the last
                // call's answer. A child that never calls the visitor leaves it false.
                item.Value.VisitObjects((IRootMetadataObject obj, ref bool cancel) => { visitAction(obj, ref cancel); cancelled = cancel; });
                if (cancelled)
                    break;
            }
        }

        /// <summary>
        /// 按类型遍历元数据
        /// </summary>
        /// <param name="visitAction">元数据访问方法，返回false时中止遍历</param>
        /// <param name="objectType">遍历类型</param>
        public void VisitObjects(MetadataVisitAction visitAction, RootObjectType objectType)
        {
            // Same traversal as above, limited to objects of the given type in each child.
            bool cancelled = false;
            foreach (var item in _innerContainers)
            {
                item.Value.VisitObjects((IRootMetadataObject obj, ref bool cancel) => { visitAction(obj, ref cancel); cancelled = cancel; }, objectType);
                if (cancelled)
                    break;
            }
        }
        #endregion
    }
}
