/*
 * Checks the metric events the OOBE process posts to the server and the registry markers it leaves
 * for them. The first Do-Registration posts five distinct events. Later runs post nothing more
 * unless FromVersion changes, and then OOBEAddinUpdated is posted again.
 */
using PririZa;
using System;
using System.Linq;
using Xunit;

namespace OblaVan.Tests
{
    public class MetricsTests
    {
        [Fact]
        public void TheFirstOOBEProcessPostsTheSetupEvents()
        {
            using (var server = TestEnvironment.Start())
            {
                TestEnvironment.SetMachineInfo();
                TestEnvironment.WriteSetupFiles("ann@example.com");

                TestEnvironment.Request("Do-Registration");

                // ToDictionary throws on a duplicate key, so this line also fails the test if one
                // run posts the same event name twice.
                var events = server.Events.ToDictionary(item => item.Key, item => item.Value);
                string today = DateTime.Now.ToString("yyyy-MM-dd");
                // The names are sorted before comparing, so the order in which events are posted
                // does not matter.
                Assert.Equal(new[] { "DeviceActivated", "EvritraIDComplete", "FirstBootComplete", "OOBEAddinUpdated", "RegistrationComplete" },
                    events.Keys.OrderBy(name => name));
                Assert.Equal("success", events["RegistrationComplete"]["RegistrationResult"]);
                Assert.Equal(today, events["RegistrationComplete"]["OOBEDate"]);
                Assert.Equal("success", events["EvritraIDComplete"]["EvritraIDResult"]);
                // Latency is expected as the number of whole days from a fixed date to today, as
                // text. Both dates are midnights, so a difference of 10 days gives "10".
                Assert.Equal((DateTime.Today - new DateTime(2026, 3, 1)).Days.ToString(), events["DeviceActivated"]["Latency"]);
                Assert.Equal("5B10W1,5B10W2", events["DeviceActivated"]["MfgSoftwarePNList"]);
                Assert.Equal("neverinstalled", events["OOBEAddinUpdated"]["FromVersion"]);
                Assert.Equal("valid", events["FirstBootComplete"]["EmailStatus"]);
                // Each posted event leaves one of these markers; the next test relies on them when
                // a repeat run posts nothing.
                foreach (string done in new[] { "DoneEvritraIDComplete", "DoneRegistrationComplete", "UpdateDay1DeviceActived", "DoneOOBEAddinUpdated" })
                {
                    Assert.NotNull(TestEnvironment.Value(done));
                }
            }
        }

        [Fact]
        public void EventsAreNotPostedTwiceButAnUpdatedAddinIsReported()
        {
            using (var server = TestEnvironment.Start())
            {
                TestEnvironment.SetMachineInfo();
                TestEnvironment.WriteSetupFiles("ann@example.com");

                TestEnvironment.Request("Do-Registration");
                TestEnvironment.Request("Do-Registration");
                // Five events after two runs means the second run posted none.
                Assert.Equal(5, server.Events.Count);

                // Setting FromVersion to an older version makes the next run post exactly one more
                // event, OOBEAddinUpdated, carrying that version, while the other four stay
                // suppressed.
                RegistryAccessEx.SetRegistryValueInOOBE("FromVersion", "0.9.0.0");
                TestEnvironment.Request("Do-Registration");

                Assert.Equal(6, server.Events.Count);
                Assert.Equal("OOBEAddinUpdated", server.Events[5].Key);
                Assert.Equal("0.9.0.0", server.Events[5].Value["FromVersion"]);
            }
        }
    }
}
