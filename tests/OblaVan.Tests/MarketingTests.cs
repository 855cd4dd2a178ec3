/*
 * Checks that the OOBE process reads the marketing opt-in from uap.xml in the LID UAP local state
 * directory and posts it to the server. A repeat run with the same address should post nothing,
 * while a changed address should post again.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace OblaVan.Tests
{
    public class MarketingTests
    {
        /// <summary>
        /// CreateLocalStateDirs runs first because File.WriteAllText throws when the target
        /// directory does not exist; the consent setting is what the server later records as the
        /// opt-in value.
        /// </summary>
        private static void WriteUapXml(string email)
        {
            TestEnvironment.CreateLocalStateDirs();
            File.WriteAllText(Path.Combine(Shared.CurrentUserDirectory.Instance.GetLIDUapLocalStateDir(), "uap.xml"),
                "<UAPOOBEDataResponse><SettingList><Setting key=\"email\">" + email + "</Setting><Setting key=\"userid\">ann-001</Setting>"
                + "<Setting key=\"consent\">true</Setting></SettingList></UAPOOBEDataResponse>");
        }

        [Fact]
        public void TheOOBEProcessPostsTheOptInFromUapXml()
        {
            using (var server = TestEnvironment.Start())
            {
                TestEnvironment.SetMachineInfo();
                TestEnvironment.WriteSetupFiles("ann@example.com");
                WriteUapXml("ann@example.com");

                TestEnvironment.Request("Do-Registration");

                // Each posted opt-in is recorded as a pair of the e-mail address and the consent
                // value from uap.xml.
                Assert.Equal(new[] { new KeyValuePair<string, string>("ann@example.com", "true") }, server.OptIns);
                Assert.Equal("true", TestEnvironment.Value("MarketOptProcessResult"));
                Assert.Equal("ann@example.com", TestEnvironment.Value("MarketOptEmail"));
                Assert.Equal("enabled", TestEnvironment.Value("MarketOptProcessStatus"));
            }
        }

        [Fact]
        public void TheOptInIsPostedAgainOnlyForANewEmail()
        {
            using (var server = TestEnvironment.Start())
            {
                TestEnvironment.SetMachineInfo();
                TestEnvironment.WriteSetupFiles("ann@example.com");
                WriteUapXml("ann@example.com");

                TestEnvironment.Request("Do-Registration");
                // The second run with an unchanged address must not post, so the list still has
                // one entry.
                TestEnvironment.Request("Do-Registration");
                Assert.Single(server.OptIns);

                // Changing only the address in uap.xml is enough for the next run to post a second
                // opt-in, found at index 1.
                WriteUapXml("bob@example.com");
                TestEnvironment.Request("Do-Registration");

                Assert.Equal("bob@example.com", server.OptIns[1].Key);
            }
        }
    }
}
