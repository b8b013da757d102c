namespace VALRELIO.Runtime.Core
{
    /// <summary>
    /// Runtime实例工厂
    /// </summary>
    public interface IRuntimeInstanceFactory
    {
        /// <summary>
        /// 创建一个Runtime实例
        /// </summary>
        /// <returns>Runtime实例</returns>
        IRuntimeInstance Create();
    }
}
