/*
 * Runs the runtime once against an application folder as a console check. The folder is resolved
 * first and then set in two places: as the DataDirectory that connection strings use, and as the
 * configuration manager's AppDirectory, whose config subfolder the settings are read from. Both
 * are set before RuntimeManager.Start. Between start and stop it prints the cultures, the debug
 * flag and the data source names, opens and closes one connection per data source, and lists the
 * metadata full names. PrintingListener is a sample listener that only reports its start and stop
 * hooks.
 */
using System;
using System.Data;
using System.IO;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Core.Databases;
using VALRELIO.Runtime.Metadata.Engine;

namespace VALRELIO.Runtime.Examples.Host
{
    /// <summary>
    /// Starts the runtime on an application folder (default: the "app" folder beside this program),
    /// prints what it loaded and stops it.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // A relative folder argument is made absolute against the current directory, e.g.
            // "myapp" run from /work becomes /work/myapp. With no argument, the app folder beside
            // the executable is used.
            string appDirectory = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app"));
            // Connection strings may name files as |DataDirectory|/name, under the application folder.
            AppDomain.CurrentDomain.SetData("DataDirectory", appDirectory);
            VALRELIOConfigurationManager.AppDirectory = appDirectory;

            RuntimeManager.Start();
            try
            {
                SystemInfo system = SystemInfo.Instance;
                Console.WriteLine("application:  " + appDirectory);
                Console.WriteLine("cultures:     " + string.Join(", ", system.SupportedCultureKeys) + " (default " + system.DefaultCultureKey + ")");
                Console.WriteLine("debug mode:   " + system.ApplicationDebugMode);
                Console.WriteLine("data sources: " + string.Join(", ", VALRELIODbProviderFactory.DataSourceNames));
                foreach (string name in VALRELIODbProviderFactory.DataSourceNames)
                {
                    // If Open throws, the using block disposes the connection and the finally
                    // block still stops the runtime. The exception then leaves Main, so "stopped"
                    // is not printed and 0 is not returned.
                    using (IDbConnection connection = VALRELIODbProviderFactory.GetDbProvider(name).CreateConnection())
                    {
                        connection.Open();
                        Console.WriteLine("  " + name + ": " + connection.GetType().FullName + " opened");
                    }
                }
                Console.WriteLine("metadata:     " + string.Join(", ", MetadataEngineFactory.Engine.GetFullNames()));
            }
            finally
            {
                RuntimeManager.Stop();
            }
            Console.WriteLine("stopped");
            return 0;
        }
    }

    /// <summary>
    /// A listener an application folder can configure: &lt;listener&gt;&lt;handler type="VALRELIO.Runtime.Examples.Host.PrintingListener, Host" /&gt;&lt;/listener&gt;
    /// </summary>
    public class PrintingListener : AbstractRuntimeListener
    {
        /// <summary>
        /// AllowParallel is not overridden, so this listener keeps the base class value of false.
        /// </summary>
        public override void OnStart(RuntimeEventArgs e)
        {
            Console.WriteLine("PrintingListener started");
        }

        public override void OnStop(RuntimeEventArgs e)
        {
            Console.WriteLine("PrintingListener stopped");
        }
    }
}
