/*
 * Internal contract RuntimeInstance uses to register, clear, start and stop runtime listeners.
 */
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.Core
{
    /// <summary>
    /// 运行时监听器管理器接口。
    /// </summary>
    internal interface IRuntimeListenerManager
    {
        bool RegisterListener(IRuntimeListener listener);
        void ClearListeners();
        void StartListener();
        void StopListener();

    }
}
