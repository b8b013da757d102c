/*
 * Checks the runtime's start, restart and stop cycle. Configured system settings must reach
 * SystemInfo: languages, defines, debug mode and first week day. Configured listeners are resolved
 * and called, with duplicate handlers dropped and parallel ones run off the calling thread. A
 * second Start is refused, and a listener type that cannot be resolved aborts the start. The
 * listeners below record into static fields, so each test resets them first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Context;
using VALRELIO.Runtime.Core;
using Xunit;

namespace VALRELIO.Runtime.Tests
{
    /// <summary>
    /// Records one entry per start or stop, including the default culture key seen at start, so a
    /// restart with new languages shows up in the list.
    /// </summary>
    public class RecordingListener : AbstractRuntimeListener
    {
        public static readonly List<string> Events = new List<string>();

        public override void OnStart(RuntimeEventArgs e)
        {
            Events.Add("start " + SystemInfo.Instance.DefaultCultureKey);
        }

        public override void OnStop(RuntimeEventArgs e)
        {
            Events.Add("stop");
        }
    }

    /// <summary>
    /// Records which thread ran its start; AllowParallel returning true is what moves it off the
    /// caller's thread.
    /// </summary>
    public class ParallelListener : AbstractRuntimeListener
    {
        public static int StartThread;

        public override bool AllowParallel
        {
            get { return true; }
        }

        public override void OnStart(RuntimeEventArgs e)
        {
            StartThread = Thread.CurrentThread.ManagedThreadId;
        }
    }

    public class RuntimeManagerTests
    {
        /// <summary>
        /// firstWeekDay 1 maps to Monday, the first listed language becomes the default, and the
        /// two add keys become defines.
        /// </summary>
        private const string SYSTEM = "<system firstWeekDay=\"1\" languages=\"en zh-TW\"><add key=\"debug\" value=\"true\" /><add key=\"Region\" value=\"north\" /></system>";

        [Fact]
        public void StartAppliesSettingsAndRunsConfiguredListeners()
        {
            // RecordingListener is listed twice to show that the duplicate is dropped.
            string listeners = "<listener><handler type=\"VALRELIO.Runtime.Tests.RecordingListener, VALRELIO.Runtime.Tests\" />"
                + "<handler type=\"VALRELIO.Runtime.Tests.RecordingListener, VALRELIO.Runtime.Tests\" />"
                + "<handler type=\"VALRELIO.Runtime.Tests.ParallelListener, VALRELIO.Runtime.Tests\" /></listener>";
            string dir = TestApp.Create(SYSTEM + listeners);
            // Static state from an earlier test would change the assertions, so it is reset here.
            RecordingListener.Events.Clear();
            ParallelListener.StartThread = 0;

            RuntimeManager.Start();
            try
            {
                Assert.True(RuntimeManager.IsStarted);
                SystemInfo system = SystemInfo.Instance;
                // Culture names are stored with an underscore: "zh-TW" becomes "zh_TW".
                Assert.Equal(new[] { "en", "zh_TW" }, system.SupportedCultureKeys);
                Assert.Equal("en", system.DefaultCultureKey);
                // The define was configured as "Region" but is found with "region".
                Assert.Equal("north", system.GetDefine("region"));
                Assert.True(system.ApplicationDebugMode);
                Assert.Equal(DayOfWeek.Monday, DateTimeUtils.FirstWeekDay);

                // The current culture key follows the request's client culture when that culture
                // is supported.
                DataContextManager.RequestContext = new RequestContext { ClientCulture = CultureInfo.GetCultureInfo("zh-TW") };
                Assert.Equal("zh_TW", system.CurrentCultureKey);
                // A client culture that is not supported falls back to the default.
                DataContextManager.RequestContext = new RequestContext { ClientCulture = CultureInfo.GetCultureInfo("fr-FR") };
                Assert.Equal("en", system.CurrentCultureKey);
                // Clearing the request context keeps the client culture from leaking into later
                // code.
                DataContextManager.RequestContext = null;

                // The duplicate handler is dropped; the parallel listener ran on a pool thread.
                Assert.Equal(new[] { "start en" }, RecordingListener.Events);
                Assert.NotEqual(0, ParallelListener.StartThread);
                Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, ParallelListener.StartThread);

                // A restart reads the changed settings again.
                TestApp.WriteConfig(dir, SYSTEM.Replace("en zh-TW", "zh-TW, en, zh-CN") + listeners);
                // Restart stops and starts again, so the listener records "stop" and a new start
                // with the new default.
                RuntimeManager.Restart();
                Assert.Equal("zh_TW", SystemInfo.Instance.DefaultCultureKey);
            }
            finally
            {
                RuntimeManager.Stop();
            }
            Assert.False(RuntimeManager.IsStarted);
            // Each Start and Stop added exactly one entry, and "stop" is recorded before each new
            // start.
            Assert.Equal(new[] { "start en", "stop", "start zh_TW", "stop" }, RecordingListener.Events);
        }

        [Fact]
        public void SecondStartWithoutStopThrows()
        {
            TestApp.Create("");
            RuntimeManager.Start();
            try
            {
                // Start on a runtime that is already running is refused; the finally block still
                // stops it.
                VALRELIORuntimeException ex = Assert.Throws<VALRELIORuntimeException>(() => RuntimeManager.Start());
                Assert.Contains("REPEAT_START_RUNTIME", ex.Message);
                // Without a system section the default languages apply.
                Assert.Equal("zh_CN", SystemInfo.Instance.DefaultCultureKey);
            }
            finally
            {
                RuntimeManager.Stop();
            }
        }

        [Fact]
        public void UnresolvableListenerStopsTheStart()
        {
            TestApp.Create("<listener><handler type=\"No.Such.Listener, VALRELIO.Runtime.Tests\" /></listener>");
            RecordingListener.Events.Clear();
            try
            {
                // The type name cannot be resolved, so Start fails with TypeLoadException.
                Assert.Throws<TypeLoadException>(() => RuntimeManager.Start());
            }
            finally
            {
                RuntimeManager.Stop();
            }
            // Nothing was recorded, not even by the Stop that follows the failed start.
            Assert.Empty(RecordingListener.Events);
        }
    }
}
