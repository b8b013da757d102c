namespace VALRELIO.Runtime.Core.Loaders
{
    /// <summary>
    /// 装载目录
    /// </summary>
    public enum LoadFolder
    {
        /// <summary>
        /// 系统程序集目录
        /// </summary>
        System = 1,

        /// <summary>
        /// 系统补丁程序集目录
        /// </summary>
        [System.Obsolete("保留字段")]
        SystemPatch = 2,

        /// <summary>
        /// 用户程序集目录
        /// </summary>
        User = 99
    }
}
