/*
 * Checks Do-Registration from end to end: the account request to the server, the registry values
 * it stores, and the status XML files in the LID UAP and companion local state directories. It
 * also checks how a stored result or stored PostData decides whether a later run sends again.
 * Status files that fail to write are kept in the registry and written on a later run once the
 * directories exist. The last two tests build OOBEInfo straight from setup files to check which
 * box checkbox2 is counted as.
 */
using Microsoft.Win32;
using PririZa;
using System.IO;
using Xunit;

namespace OblaVan.Tests
{
    public class RegistrationTests
    {
        /// <summary>
        /// Gives null rather than throwing when the file is missing, so a missing file shows up as
        /// a failed assertion instead of a FileNotFoundException.
        /// </summary>
        private static string StatusFile(string dir, string name)
        {
            string file = Path.Combine(dir, name);
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        [Fact]
        public void DoRegistrationRegistersTheUserAndWritesTheStatusFiles()
        {
            using (var server = TestEnvironment.Start())
            {
                TestEnvironment.SetMachineInfo();
                TestEnvironment.WriteSetupFiles("ann@example.com");
                // The directories exist before the run, so the status files are written on the
                // first attempt.
                TestEnvironment.CreateLocalStateDirs();
                // An unrelated file in the temp directory is checked afterwards, so the
                // registration must leave other programs' temp files untouched.
                string otherTempFile = Path.Combine(Path.GetTempPath(), "data.blob");
                File.WriteAllText(otherTempFile, "another program's data");

                Assert.Equal("Do System Registration Action", TestEnvironment.Request("Do-Registration").Payload);
                Assert.Equal("another program's data", File.ReadAllText(otherTempFile));
                File.Delete(otherTempFile);

                Assert.Contains("ann@example.com", server.Accounts);
                Assert.Equal("success", TestEnvironment.Value("EvritraIDResult"));
                Assert.Equal("ann@example.com", TestEnvironment.Value("EvritraID"));
                Assert.Equal("true", TestEnvironment.Value("RegistrationDevice"));
                Assert.Equal("true", TestEnvironment.Value("UserChoice_CheckboxLID"));
                Assert.NotNull(TestEnvironment.Value("OOBEProcessed"));
                Assert.NotNull(TestEnvironment.Value("FirstBoot"));
                Assert.Equal(SystemInfo.GetInstance().OobeVersion, TestEnvironment.Value("Version"));
                // The integer 1 compares equal only to a boxed int, so Enabled must be stored as a
                // DWORD.
                Assert.Equal(1, Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\AnonymousMetrics").GetValue("Enabled"));
                Assert.Equal("ann@example.com", RegistryAccessEx.GetMcAfeeValueInRegistry("Email"));
                // Both local state directories are expected to get the same two status files with
                // the same content.
                foreach (string dir in new[] { Shared.CurrentUserDirectory.Instance.GetLIDUapLocalStateDir(), Shared.CurrentUserDirectory.Instance.GetCompanionLocalStateDir() })
                {
                    Assert.Contains("<Setting key=\"Email\">ann@example.com</Setting>", StatusFile(dir, "UAPOOBEDataResponse.xml"));
                    Assert.Contains("<Setting key=\"name\">Ann Lee</Setting>", StatusFile(dir, "UAPOOBEDataResponse.xml"));
                    Assert.Contains("<Setting key=\"serialNumber\">PF1ABCDE</Setting>", StatusFile(dir, "OOBERegistationStatus.xml"));
                }
                // After a successful run all three capabilities read true, whereas before any run
                // they are false, true, false.
                Assert.Equal(new[] { true, true, true }, RequestTests.Capabilities(TestEnvironment.Request("Get-Capability")));
            }
        }

        /// <summary>
        /// The stored EvritraIDResult decides whether a second run sends again. After success or
        /// already exists it sends nothing, giving one request in total. After invalidemail it
        /// sends again, giving two. Adding the address to server.Accounts first makes the server
        /// report the account as existing.
        /// </summary>
        [Theory]
        [InlineData("ann@example.com", false, "success", 1)]
        [InlineData("ann@example.com", true, "already exists", 1)]
        [InlineData("not-an-e-mail", false, "invalidemail", 2)]
        public void TheStoredResultDecidesWhetherTheNextRunSendsAgain(string email, bool registeredBefore, string result, int requests)
        {
            using (var server = TestEnvironment.Start())
            {
                TestEnvironment.SetMachineInfo();
                TestEnvironment.WriteSetupFiles(email);
                if (registeredBefore)
                {
                    server.Accounts.Add(email);
                }

                TestEnvironment.Request("Do-Registration");
                Assert.Equal(result, TestEnvironment.Value("EvritraIDResult"));
                TestEnvironment.Request("Do-Registration");

                Assert.Equal(requests, server.CreateRequests);
            }
        }

        [Fact]
        public void AFailedStatusFileWriteIsKeptAndWrittenOnALaterRun()
        {
            using (TestEnvironment.Start())
            {
                TestEnvironment.SetMachineInfo();
                TestEnvironment.WriteSetupFiles("ann@example.com");

                // Without CreateLocalStateDirs both status file writes fail. The run records false
                // for each target and keeps the XML text in the registry for a later attempt.
                TestEnvironment.Request("Do-Registration");
                Assert.Equal("false", TestEnvironment.Value("SuccessToLIDUAP"));
                Assert.Equal("false", TestEnvironment.Value("SuccessToCompanion"));
                Assert.Contains("ann@example.com", TestEnvironment.Value("XmlFileToLIDUAP"));

                // Once the directories exist, the next run writes the kept XML and sets both flags
                // to true.
                TestEnvironment.CreateLocalStateDirs();
                TestEnvironment.Request("Do-Registration");

                Assert.Equal("true", TestEnvironment.Value("SuccessToLIDUAP"));
                Assert.Equal("true", TestEnvironment.Value("SuccessToCompanion"));
                Assert.Contains("ann@example.com", StatusFile(Shared.CurrentUserDirectory.Instance.GetCompanionLocalStateDir(), "UAPOOBEDataResponse.xml"));
            }
        }

        /// <summary>
        /// A stored PostData whose model field is empty makes the next run send the registration
        /// again (two requests), while one with a model sends nothing more. Either way the stored
        /// PostData is removed.
        /// </summary>
        [Theory]
        [InlineData("a=1&model=&serial=PF1&b=2", 2)]
        [InlineData("a=1&model=20XW&serial=PF1&b=2", 1)]
        public void AStoredPostDataWithAnEmptyModelSendsTheRegistrationAgain(string postData, int requests)
        {
            using (var server = TestEnvironment.Start())
            {
                TestEnvironment.SetMachineInfo();
                TestEnvironment.WriteSetupFiles("ann@example.com");
                TestEnvironment.Request("Do-Registration");

                RegistryAccessEx.SetRegistryValueInOOBE("PostData", postData);
                TestEnvironment.Request("Do-Registration");

                Assert.Equal(requests, server.CreateRequests);
                Assert.Null(TestEnvironment.Value("PostData"));
            }
        }

        /// <summary>
        /// Without SetMachineInfo nothing is sent and no result is stored, yet the status file is
        /// still written.
        /// </summary>
        [Fact]
        public void AMachineWithoutMachineInfoWritesTheStatusFilesButRegistersNothing()
        {
            using (var server = TestEnvironment.Start())
            {
                TestEnvironment.WriteSetupFiles("ann@example.com");
                TestEnvironment.CreateLocalStateDirs();

                TestEnvironment.Request("Do-Registration");

                Assert.Equal(0, server.CreateRequests);
                Assert.Null(TestEnvironment.Value("EvritraIDResult"));
                Assert.NotNull(StatusFile(Shared.CurrentUserDirectory.Instance.GetLIDUapLocalStateDir(), "UAPOOBEDataResponse.xml"));
            }
        }

        /// <summary>
        /// Here checkbox2 has no name attribute, so its value is counted as the data collection
        /// box, which is Unchecked. The LID box takes the customerinfo value, marketing and
        /// protection come out NotFound, and protection is stored as not offered.
        /// </summary>
        [Fact]
        public void AnOldSetupFileGivesTheSecondBoxToDataCollection()
        {
            using (TestEnvironment.Start())
            {
                File.WriteAllText(Path.Combine(TestEnvironment.InfoDir, "oobe.xml"),
                    "<FirstExperience><oobe><oem><registration><checkbox2><label>Share usage data</label></checkbox2></registration></oem></oobe></FirstExperience>");
                File.WriteAllText(Path.Combine(TestEnvironment.InfoDir, "userchoices.xml"),
                    "<oobe><oemdata><customerinfo><value>true</value></customerinfo><checkbox2><value>false</value></checkbox2></oemdata></oobe>");

                var oobeInfo = new OOBEInfo(true);

                Assert.Equal(OOBEInfo.OOBEXmlResult.Checked, oobeInfo.UserChoice_Checkbox_LID);
                Assert.Equal(OOBEInfo.OOBEXmlResult.NotFound, oobeInfo.UserChoice_Checkbox_MarketOpt);
                Assert.Equal(OOBEInfo.OOBEXmlResult.NotFound, oobeInfo.UserChoice_Checkbox_Protect);
                Assert.Equal(OOBEInfo.OOBEXmlResult.Unchecked, oobeInfo.UserChoice_Checkbox_Telemetry);
                // This older setup layout is expected to report page version W10_WW_1.1.
                Assert.Equal("W10_WW_1.1", oobeInfo.GetOOBEPageVersion());
                Assert.Equal("not offered", TestEnvironment.Value("UserChoice_CheckboxProtectStuff"));
            }
        }

        /// <summary>
        /// With a name attribute, and a choices label matching the setup label, checkbox2 stays the
        /// protection box, so the data collection box comes out NotFound.
        /// </summary>
        [Fact]
        public void AChoicesLabelNamingMcAfeeKeepsTheSecondBoxForProtection()
        {
            using (TestEnvironment.Start())
            {
                File.WriteAllText(Path.Combine(TestEnvironment.InfoDir, "oobe.xml"),
                    "<FirstExperience><oobe><oem><registration><checkbox2 name=\"thirdparty\"><label>McAfee LiveSafe</label></checkbox2></registration></oem></oobe></FirstExperience>");
                File.WriteAllText(Path.Combine(TestEnvironment.InfoDir, "userchoices.xml"),
                    "<oobe><oemdata><checkbox2><value>true</value><label>McAfee LiveSafe</label></checkbox2></oemdata></oobe>");

                var oobeInfo = new OOBEInfo(true);

                Assert.Equal(OOBEInfo.OOBEXmlResult.Checked, oobeInfo.UserChoice_Checkbox_Protect);
                Assert.Equal(OOBEInfo.OOBEXmlResult.NotFound, oobeInfo.UserChoice_Checkbox_Telemetry);
            }
        }
    }
}
