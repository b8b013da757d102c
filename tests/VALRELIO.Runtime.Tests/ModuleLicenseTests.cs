/*
 * Checks that module verification passes while no licence is loaded. Loading a licence from an
 * empty configuration fails with a runtime exception carrying a code, and verification still
 * passes after that failed load.
 */
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Core.EncryptionLocks;
using Xunit;

namespace VALRELIO.Runtime.Tests
{
    public class ModuleLicenseTests
    {
        [Fact]
        public void ModulesPassWhileNoLicenceIsLoadedAndLoadingFailsWithoutTheLicenceResource()
        {
            // Runs before any configuration is created, so no licence is loaded.
            ModuleLicenseManager.Verify("Sales.Order");

            TestApp.Create("");
            VALRELIORuntimeException ex = Assert.Throws<VALRELIORuntimeException>(
                () => ModuleLicenseManager.LoadModuleLicense(VALRELIOConfigurationManager.VALRELIOConfiguration));
            Assert.Contains("000103", ex.Message);
            // The failed load left no licence in place, so verification still passes.
            ModuleLicenseManager.Verify("Sales.Order");
        }
    }
}
