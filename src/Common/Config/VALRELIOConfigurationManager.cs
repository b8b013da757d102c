/*
 * Keeps the application folder and one current VALRELIOConfiguration built from its config
 * subfolder. Each read of the configuration rebuilds a stamp from the folder path and every *.xml
 * file's name, size and write time. A new configuration object, with an empty section cache, is
 * made whenever that stamp differs from the last one. Objects obtained earlier keep their old
 * sections.
 */
using System;
using System.IO;
using System.Text;

namespace VALRELIO.Runtime.Config
{
    /// <summary>
    /// 配置管理器。配置从 &lt;AppDirectory&gt;/config 读取；该目录下的文件有变化时重新读取。
    /// </summary>
    public static class VALRELIOConfigurationManager
    {
        private const string CONFIG_DIRECTORY = "config";
        private static readonly object syncObj = new object();
        /// <summary>
        /// Null until a host assigns it.
        /// </summary>
        private static string _appDirectory;
        /// <summary>
        /// Stamp of the folder when _configuration was built.
        /// </summary>
        private static string _stamp;
        private static VALRELIOConfiguration _configuration;

        /// <summary>
        /// 应用程序目录，默认为应用程序的基目录，可由宿主设置。
        /// </summary>
        public static string AppDirectory
        {
            // Assigning null goes back to the application base directory.
            get { return _appDirectory ?? AppDomain.CurrentDomain.BaseDirectory; }
            set { _appDirectory = value; }
        }

        /// <summary>
        /// 是否为集成开发环境，由宿主设置。
        /// </summary>
        public static bool IsIntegration { get; set; }

        public static VALRELIOConfiguration VALRELIOConfiguration
        {
            get
            {
                // The path comes from AppDirectory on every read, and the stamp begins with it, so
                // changing AppDirectory also forces a reload.
                string configDirectory = Path.Combine(AppDirectory, CONFIG_DIRECTORY);
                lock (syncObj)
                {
                    string stamp = GetStamp(configDirectory);
                    // The lock makes concurrent callers that see the same change build only one
                    // new configuration.
                    if (_configuration == null || stamp != _stamp)
                    {
                        _configuration = new VALRELIOConfiguration(configDirectory);
                        _stamp = stamp;
                    }
                    return _configuration;
                }
            }
        }

        /// <summary>
        /// 目录与其中每个文件的名称、大小和修改时间
        /// </summary>
        private static string GetStamp(string configDirectory)
        {
            // E.g. /app/config with one 120-byte db.xml gives "/app/config|db.xml:120:<ticks>". A
            // missing folder gives just the path.
            StringBuilder stamp = new StringBuilder(configDirectory);
            if (Directory.Exists(configDirectory))
            {
                foreach (FileInfo file in new DirectoryInfo(configDirectory).GetFiles("*.xml"))
                {
                    // Adding, removing, resizing or rewriting an .xml file changes the stamp. An
                    // edit that keeps both size and write time does not.
                    stamp.Append('|').Append(file.Name).Append(':').Append(file.Length).Append(':').Append(file.LastWriteTimeUtc.Ticks);
                }
            }
            return stamp.ToString();
        }
    }
}
