namespace VALRELIO.Runtime.Core.Emit
{
    /// <summary>
    /// 动态创建工厂
    /// </summary>
    public interface IDynamicFactory
    {
        /// <summary>
        /// 创建实例
        /// </summary>
        /// <param name="arguments">构造参数</param>
        /// <returns>实例对象</returns>
        object CreateInstance(object[] arguments);
    }
}
