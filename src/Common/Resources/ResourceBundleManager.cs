/*
 * Records a runtime resource directory path given by the caller; the shown code only stores it.
 */
namespace VALRELIO.Runtime.Resources
{
    /// <summary>
    /// 资源包管理器
    /// </summary>
    public static class ResourceBundleManager
    {
        private static string _runtimeResourcePath;

        /// <summary>
        /// 设置运行时资源文件所在的目录
        /// </summary>
        public static void SetRuntimeResourcePath(string path)
        {
            _runtimeResourcePath = path;
        }
    }
}
