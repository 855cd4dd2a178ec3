/*
 * Checks how the add-in reacts to power and session events, and how it takes over settings kept
 * under an older registry key. Each test opens its own TestEnvironment.Start() scope and disposes
 * it at the end of the using block. The object that Start returns records the create requests and
 * metric events the add-in sends. The first test triggers an event only after SetMachineInfo and
 * WriteSetupFiles, because the second test shows that an event without the setup files sends
 * nothing.
 */
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Microsoft.Win32;
using PririZa;
using System;
using Xunit;

namespace OblaVan.Tests
{
    public class EventTests
    {
        /// <summary>
        /// Among power triggers only OOBEresume is expected to send one create request, and among
        /// session triggers only SessionLogon; Resume and SessionLogoff send none.
        /// </summary>
        [Theory]
        [InlineData("power", "OOBEresume", 1)]
        [InlineData("power", "Resume", 0)]
        [InlineData("session", "SessionLogon", 1)]
        [InlineData("session", "SessionLogoff", 0)]
        public void OnlyTheOOBEResumeAndALogonStartTheOOBEProcess(string kind, string trigger, int requests)
        {
            using (var server = TestEnvironment.Start())
            {
                TestEnvironment.SetMachineInfo();
                TestEnvironment.WriteSetupFiles("ann@example.com");

                if (kind == "power")
                {
                    // The trigger text is parsed by enum member name, so an InlineData value that
                    // is not a member throws ArgumentException and fails that case.
                    TestEnvironment.Addin.OnPowerEvent(new PowerEventArgs { Trigger = (PowerTrigger)Enum.Parse(typeof(PowerTrigger), trigger) });
                }
                else
                {
                    TestEnvironment.Addin.OnSessionChange(new SessionChangeEventArgs { Trigger = (SessionChangeTrigger)Enum.Parse(typeof(SessionChangeTrigger), trigger) });
                }

                Assert.Equal(requests, server.CreateRequests);
            }
        }

        [Fact]
        public void TheFirstLaunchWithoutUserChoicesOnlySetsTheLaunchTag()
        {
            using (var server = TestEnvironment.Start())
            {
                TestEnvironment.SetMachineInfo();

                // The first event comes before the setup files exist, so it only leaves the launch
                // tag.
                TestEnvironment.Addin.OnPowerEvent(new PowerEventArgs { Trigger = PowerTrigger.OOBEresume });
                Assert.NotNull(TestEnvironment.Value("AddinFirstLaunch"));
                Assert.Empty(server.Events);
                Assert.Null(TestEnvironment.Value("SuccessToLIDUAP"));

                // Once the setup files exist, a second OOBEresume sends one request, so the launch
                // tag from the first run does not block a later OOBE process.
                TestEnvironment.WriteSetupFiles("ann@example.com");
                TestEnvironment.Addin.OnPowerEvent(new PowerEventArgs { Trigger = PowerTrigger.OOBEresume });

                Assert.Equal(1, server.CreateRequests);
            }
        }

        [Fact]
        public void TheAddinMovesTheOldSettingsToItsKey()
        {
            using (TestEnvironment.Start())
            {
                // The old key gets listed values, one unlisted value and a SysInfo subkey before
                // the first request. That request is expected to copy the listed values to the
                // add-in's key and drop Unlisted. It should also move Region to where
                // ReadRegistryValueFromOOBESys reads it, and then delete the old key.
                using (RegistryKey old = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Evritra\OOBEPluginInfo"))
                {
                    old.SetValue("UserChoice_CheckboxLID", "true");
                    old.SetValue("UserChoice_CheckboxMarkOpt", "false");
                    old.SetValue("UserChoice_CheckboxProtectStuff", "true");
                    old.SetValue("UserChoice_CheckboxDataCollection", "true");
                    old.SetValue("Version", "0.9.0.0");
                    old.SetValue("Unlisted", "x");
                    old.CreateSubKey("SysInfo").SetValue("Region", "EU");
                }

                TestEnvironment.Request("Get-Capability");

                Assert.Equal("false", TestEnvironment.Value("UserChoice_CheckboxMarkOpt"));
                Assert.Equal("0.9.0.0", TestEnvironment.Value("Version"));
                Assert.Null(TestEnvironment.Value("Unlisted"));
                Assert.Equal("EU", RegistryAccessEx.ReadRegistryValueFromOOBESys(new[] { "Region" })[0]);
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Evritra\OOBEPluginInfo"));
            }

            // In a fresh environment with no old key, the migration is expected to record
            // FromVersion as neverinstalled.
            using (TestEnvironment.Start())
            {
                TestEnvironment.Request("Get-Capability");

                Assert.Equal("neverinstalled", TestEnvironment.Value("FromVersion"));
            }
        }
    }
}
