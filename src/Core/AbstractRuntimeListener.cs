/*
 * Base listener whose hooks do nothing and which does not allow parallel runs, so subclasses
 * override only the hooks they need.
 */
namespace VALRELIO.Runtime.Core
{
    /// <summary>
    /// 运行时监听器基类，各个方法默认什么也不做，默认不允许并行。
    /// </summary>
    public abstract class AbstractRuntimeListener : IRuntimeListener2
    {
        public IRuntimeInstance RuntimeInstance { get; set; }

        public virtual bool AllowParallel
        {
            get { return false; }
        }

        public virtual void OnStart(RuntimeEventArgs e)
        {
        }

        public virtual void OnStop(RuntimeEventArgs e)
        {
        }

        public virtual void OnRefresh(RuntimeEventArgs e)
        {
        }
    }
}
