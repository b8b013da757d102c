namespace VALRELIO.Runtime.Core
{
    /// <summary>
    /// 运行时监听器接口。
    /// </summary>
    public interface IRuntimeListener
    {
        /// <summary>
        /// 获取或设置Runtime实例
        /// </summary>
        IRuntimeInstance RuntimeInstance { get; set; }

        /// <summary>
        /// Runtime启动时调用本方法。
        /// </summary>
        /// <param name="e">包含配置数据的事件参数对象。</param>
        void OnStart(RuntimeEventArgs e);

        /// <summary>
        /// Runtime关闭时调用本方法。
        /// </summary>
        /// <param name="e">包含配置数据的事件参数对象。</param>
        void OnStop(RuntimeEventArgs e);

        /// <summary>
        /// Runtime刷新时调用本方法。
        /// </summary>
        /// <param name="e">包含配置数据的事件参数对象。</param>
        void OnRefresh(RuntimeEventArgs e);
    }
}
