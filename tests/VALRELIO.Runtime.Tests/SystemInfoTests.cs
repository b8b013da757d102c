/*
 * Checks SystemInfo without starting the runtime. It is built from empty dictionaries, and its
 * cultures come from a comma-separated list whose first entry is the default. Unknown cultures and
 * defines have their own fallback values.
 */
using System.Collections.Generic;
using System.Globalization;
using VALRELIO.Runtime.Core;
using Xunit;

namespace VALRELIO.Runtime.Tests
{
    public class SystemInfoTests
    {
        [Fact]
        public void CulturesAndDefinesWithoutAStart()
        {
            // Empty dictionaries mean no cultures or defines until InitSupportedCultureInfo is
            // called.
            SystemInfo system = new SystemInfo(new Dictionary<string, CultureInfo>(), new Dictionary<string, string>());
            system.InitSupportedCultureInfo("zh-TW, en");
            Assert.Equal("zh_TW", system.DefaultCultureKey);
            Assert.Equal(CultureInfo.GetCultureInfo("en"), system.GetCulture("en"));
            Assert.Equal("en", system.GetCultureKey(CultureInfo.GetCultureInfo("en")));
            // A culture outside the supported list gives null, both from its key and from its
            // CultureInfo.
            Assert.Null(system.GetCultureKey(CultureInfo.GetCultureInfo("fr-FR")));
            Assert.Null(system.GetCulture("fr_FR"));

            // An empty value adds the missing defaults and makes zh_CN the default.
            system.InitSupportedCultureInfo("");
            Assert.Equal("zh_CN", system.DefaultCultureKey);
            Assert.Equal(new[] { "en", "zh_CN", "zh_TW" }, system.SupportedCultureKeys);
            Assert.Equal(CultureInfo.GetCultureInfo("zh-CN"), system.GetCurrentCulture());

            // A missing define gives an empty string rather than null.
            Assert.Equal("", system.GetDefine("missing"));
            // With no debug define, debug mode is off.
            Assert.False(system.ApplicationDebugMode);
        }
    }
}
