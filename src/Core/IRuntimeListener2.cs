namespace VALRELIO.Runtime.Core
{
    /// <summary>
    /// 运行时监听器接口。
    /// </summary>
    public interface IRuntimeListener2 : IRuntimeListener
    {
        /// <summary>
        /// 是否允许并行执行
        /// </summary>
        bool AllowParallel { get; }

    }
}
