namespace VALRELIO.Runtime.Core
{
    /// <summary>
    /// 可刷新的对象接口
    /// </summary>
    public interface IRefreshableObject
    {
        /// <summary>
        /// 刷新
        /// </summary>
        void Refresh();

        /// <summary>
        /// 清理
        /// </summary>
        void Clean();
    }
}
