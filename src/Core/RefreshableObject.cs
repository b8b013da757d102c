/*
 * Refreshable objects expose public Refresh and Clean methods that forward to abstract hooks. A
 * single process-wide container keeps a list of them and runs Refresh or Clean on each one, in the
 * order they were added, while holding a lock on the list.
 */
using System.Collections.Generic;

namespace VALRELIO.Runtime.Core
{
    /// <summary>
    /// 可刷新对象的基类
    /// </summary>
    public abstract class RefreshableObject : IRefreshableObject
    {
        public void Refresh()
        {
            DoRefresh();
        }

        public void Clean()
        {
            DoClean();
        }

        protected abstract void DoRefresh();

        protected abstract void DoClean();
    }

    /// <summary>
    /// 可刷新对象的容器，刷新和清理时依次作用于加入的每个对象。
    /// </summary>
    public class RefreshableObjectContainer
    {
        private static readonly RefreshableObjectContainer _instance = new RefreshableObjectContainer();
        /// <summary>
        /// Duplicates are kept, so an object added twice is refreshed twice, and nothing removes
        /// entries.
        /// </summary>
        private readonly List<IRefreshableObject> _objects = new List<IRefreshableObject>();

        public static RefreshableObjectContainer Instance
        {
            get { return _instance; }
        }

        public void Add(IRefreshableObject obj)
        {
            lock (_objects)
            {
                _objects.Add(obj);
            }
        }

        public void Refresh()
        {
            lock (_objects)
            {
                // The lock is held during the calls, so Add on other threads waits. If one object
                // throws, the objects after it are skipped and the exception reaches the caller.
                _objects.ForEach(obj => obj.Refresh());
            }
        }

        public void Clean()
        {
            lock (_objects)
            {
                _objects.ForEach(obj => obj.Clean());
            }
        }
    }
}
