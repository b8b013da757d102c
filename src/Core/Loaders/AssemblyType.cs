namespace VALRELIO.Runtime.Core.Loaders
{
    /// <summary>
    /// 程序集类型
    /// </summary>
    public enum AssemblyType
    {
        /// <summary>
        /// 没有类型
        /// </summary>
        None = 0,

        /// <summary>
        /// 元数据程序包
        /// </summary>
        Business,

        /// <summary>
        /// 内存加载器类型
        /// </summary>
        Metadata
    }
}
