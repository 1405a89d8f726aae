using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace ConsolePlugin.Tests
{
    public class RegistryUtilitiesTests
    {
        public RegistryUtilitiesTests()
        {
            // This runs before each test, pointing ADVAPI32_REGISTRY_FILE at registry.reg beside
            // the test assembly. The keys and values expected below come from that file.
            Environment.SetEnvironmentVariable("ADVAPI32_REGISTRY_FILE", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registry.reg"));
        }

        [Fact]
        public void GetRegistrySubKeysListsEverySubkey()
        {
            // 0 means success, and the subkeys are expected in exactly this order.
            Assert.Equal(0, RegistryUtilities.GetRegistrySubKeys(RegistryUtilities.HKLM, @"SOFTWARE\Contoso", true, out List<string> subkeys));

            Assert.Equal(new[] { "Setup", "Sites", "Updates" }, subkeys);
        }

        [Fact]
        public void GetRegistryStringValueReadsThe64BitViewAndThe32BitView()
        {
            string value = null;
            // The boolean picks the registry view. True reads the 64-bit value and false the
            // 32-bit one, and here they differ for the same key.
            Assert.Equal(0, RegistryUtilities.GetRegistryStringValue(RegistryUtilities.HKLM, @"SOFTWARE\Contoso\Setup", "Install Directory", true, ref value));
            Assert.Equal(@"C:\Program Files\Contoso", value);

            Assert.Equal(0, RegistryUtilities.GetRegistryStringValue(RegistryUtilities.HKLM, @"SOFTWARE\Contoso\Setup", "Install Directory", false, ref value));
            Assert.Equal(@"C:\Program Files (x86)\Contoso", value);
        }

        [Fact]
        public void MissingKeysGiveNonZeroCodesAndAnEmptyKeyNameThrows()
        {
            string value = "unchanged";
            // A missing key gives 2, the Win32 not-found code. Neither call changes the ref value.
            Assert.Equal(2, RegistryUtilities.GetRegistrySubKeys(RegistryUtilities.HKLM, @"SOFTWARE\Missing", true, out List<string> subkeys));
            Assert.NotEqual(0, RegistryUtilities.GetRegistryStringValue(RegistryUtilities.HKLM, @"SOFTWARE\Missing", "Install Directory", true, ref value));
            Assert.Equal("unchanged", value);

            // An empty key name throws instead of returning an error code.
            Assert.Throws<ArgumentNullException>(() => RegistryUtilities.GetRegistrySubKeys(RegistryUtilities.HKLM, "", true, out subkeys));
        }
    }
}
