/*
 * Checks the answers to the query commands sent through TestEnvironment.Request, whose Response
 * carries a JSON payload. Settings and Capabilities read the first entry of SettingList or
 * CapabilityList. They return "Key=Value" strings or bool values in payload order, and
 * RegistrationTests reuses Capabilities.
 */
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;
using PririZa;
using System.Linq;
using Xunit;

namespace OblaVan.Tests
{
    public class RequestTests
    {
        /// <summary>
        /// Throws if the payload is not JSON or lacks the SettingList path, which fails the calling
        /// test.
        /// </summary>
        internal static string[] Settings(Response response)
        {
            return JObject.Parse(response.Payload)["SettingList"][0]["Setting"].Select(setting => setting["Key"] + "=" + setting["Value"]).ToArray();
        }

        internal static bool[] Capabilities(Response response)
        {
            return JObject.Parse(response.Payload)["CapabilityList"][0]["Capability"].Select(capability => (bool)capability["Value"]).ToArray();
        }

        [Fact]
        public void GetCapabilityAnswersTheCapabilitiesAndRecordsTheMachine()
        {
            using (TestEnvironment.Start())
            {
                TestEnvironment.SetMachineInfo();

                // Before any registration the capabilities are expected to be false, true, false.
                // The request also stores the machine's model, serial, family, sub-brand and brand
                // under the OOBE system key.
                Response response = TestEnvironment.Request("Get-Capability");

                Assert.Equal("OblaVan", TestEnvironment.Addin.Name);
                Assert.Equal(new[] { "RegistrationStatus", "IsRegistrationApplicable", "DoRegistration" },
                    JObject.Parse(response.Payload)["CapabilityList"][0]["Capability"].Select(capability => (string)capability["Key"]));
                Assert.Equal(new[] { false, true, false }, Capabilities(response));
                Assert.Equal(new[] { "20XW0001US", "PF1ABCDE", "Alpha 14 Gen 2", "Alpha", "Alpha" },
                    RegistryAccessEx.ReadRegistryValueFromOOBESys(new[] { "MTM", "Serial", "Family", "Subbrand", "Brand" }));
            }
        }

        [Fact]
        public void GetRegistrationStatusReadsTheStoredResult()
        {
            using (TestEnvironment.Start())
            {
                // Only the stored result is set, and success alone makes all three registration
                // flags read true.
                RegistryAccessEx.SetRegistryValueInOOBE("EvritraIDResult", "success");

                Assert.Equal(new[] { "IsCurrentSystemRegistered=true", "IsRegisteredbyOOBE=true", "IsRegisteredbyCompanion=true" },
                    Settings(TestEnvironment.Request("Get-RegistrationStatus")));
            }
        }

        [Fact]
        public void GetOOBEStatusReadsTheResultAndTheUsersChoice()
        {
            using (TestEnvironment.Start())
            {
                TestEnvironment.WriteSetupFiles("ann@example.com");
                // A stored already exists result counts as processed, while IsMSADataReceived
                // stays false.
                RegistryAccessEx.SetRegistryValueInOOBE("EvritraIDResult", "already exists");

                Assert.Equal(new[] { "IsOOBEProcessed=true", "IsMSADataReceived=false", "IsUserConsentForRegistrationAndLIDChecked=true" },
                    Settings(TestEnvironment.Request("Get-OOBEStatus")));
            }
        }

        [Fact]
        public void AnUnknownCommandIsNotSupported()
        {
            using (TestEnvironment.Start())
            {
                Response response = TestEnvironment.Request("No-Such");

                // An unknown command gives error code 404 and a description made of the plugin
                // name, a hyphen and the command.
                Assert.Equal(404, response.ErrorCode);
                Assert.Equal("EvritraAuthenticationPlugin-No-Such is not supported", response.ErrorDesc);
            }
        }
    }
}
