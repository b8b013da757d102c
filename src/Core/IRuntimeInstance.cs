using System;

namespace VALRELIO.Runtime.Core
{
    /// <summary>
    /// Runtime实例
    /// </summary>
    public interface IRuntimeInstance : IDisposable
    {
        /// <summary>
        /// 启动Runtime
        /// </summary>
        void Start();

        /// <summary>
        /// 关闭Runtime
        /// </summary>
        void Stop();
    }
}
