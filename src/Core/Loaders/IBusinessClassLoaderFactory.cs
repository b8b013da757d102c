namespace VALRELIO.Runtime.Core.Loaders
{
    /// <summary>
    /// 业务类加载器工厂
    /// </summary>
    public interface IBusinessClassLoaderFactory
    {      
        /// <summary>
        /// 创建类加载器
        /// </summary>
        /// <returns>类加载器对象</returns>
        BusinessClassLoader CreateClassLoader();
    }
}
