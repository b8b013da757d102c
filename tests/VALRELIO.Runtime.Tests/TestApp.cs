using System;
using System.IO;
using VALRELIO.Runtime.Config;
using Xunit;

// The runtime is process-wide, so tests that start it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VALRELIO.Runtime.Tests
{
    /// <summary>
    /// A throw-away application folder that the runtime is pointed at.
    /// </summary>
    internal static class TestApp
    {
        public static string Create(string configXml)
        {
            string dir = Path.Combine(Path.GetTempPath(), "valrelio-tests", Guid.NewGuid().ToString("N"));
            WriteConfig(dir, configXml);
            VALRELIOConfigurationManager.AppDirectory = dir;
            AppDomain.CurrentDomain.SetData("DataDirectory", dir);
            return dir;
        }

        public static void WriteConfig(string dir, string configXml)
        {
            Directory.CreateDirectory(Path.Combine(dir, "config"));
            File.WriteAllText(Path.Combine(dir, "config", "runtime.xml"), "<configuration>" + configXml + "</configuration>");
        }
    }
}
