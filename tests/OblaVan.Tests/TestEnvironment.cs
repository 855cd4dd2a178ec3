using Evritra.Vantage.Addin;
using EvritraServer;
using Evritra.VantageService.Utilities.Contract;
using Microsoft.Win32;
using OblaVan.Entry;
using PririZa;
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OblaVan.Tests
{
    /// <summary>
    /// What the tests share: a registry, a Windows folder and a user data folder of their own, the
    /// stand-in vendor server on the port that the tests' OblaVan.json names, and one add-in loaded
    /// through MEF as the host loads it.
    /// </summary>
    internal static class TestEnvironment
    {
        public const string Contract = "EvritraAuthenticationPlugin";
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "oblavan-tests");
        public static readonly string InfoDir = Path.Combine(Root, "Windows", "System32", "OOBE", "Info");

        /// <summary>
        /// Mono 6.8 loses a wake-up when two threads wait in GC.WaitForPendingFinalizers at once, as
        /// two OOBEInfo loads may; a finalizer run every 100 ms ends such a wait.
        /// </summary>
        private static readonly Timer FinalizerPulse;

        public static readonly IAddin Addin;

        static TestEnvironment()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("windir", Path.Combine(Root, "Windows"));
            FinalizerPulse = new Timer(_ => { new Pulse(); GC.Collect(0); }, null, 100, 100);
            Addin = new CompositionContainer(new AssemblyCatalog(typeof(AddinEntry).Assembly)).GetExportedValue<IAddin>();
        }

        /// <summary>
        /// Clears the registry, the folders and the cached system values, and starts a new vendor
        /// server.
        /// </summary>
        public static VendorServer Start()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Evritra", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Evritra", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\PartnerShared", false);
            foreach (string dir in new[] { "Windows", "data" })
            {
                if (Directory.Exists(Path.Combine(Root, dir)))
                {
                    Directory.Delete(Path.Combine(Root, dir), true);
                }
            }
            Directory.CreateDirectory(InfoDir);
            typeof(SystemInfo).GetField("mInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(OOBEMetricsEx).GetField("mInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

            var server = new VendorServer(8611);
            server.Start();
            return server;
        }

        /// <summary>
        /// A preload machine: the MachineInfo values that the setup leaves.
        /// </summary>
        public static void SetMachineInfo()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Evritra\MachineInfo"))
            {
                key.SetValue("MTM", "20XW0001US");
                key.SetValue("SerialNumber", "PF1ABCDE");
                key.SetValue("Version", "Alpha 14 Gen 2");
                key.SetValue("BrandName", "Alpha");
                key.SetValue("MFGDATE", "03-01-2026");
                key.SetValue("CSUP", "02-20-2026");
                key.SetValue("MFGPART", "5B10W1\r\n5B10W2");
            }
        }

        /// <summary>
        /// The setup's files: the example's oobe.xml and userchoices.xml, and a user data blob.
        /// </summary>
        public static void WriteSetupFiles(string email, string name = "Ann Lee")
        {
            string examples = Path.Combine(Path.GetDirectoryName(typeof(TestEnvironment).Assembly.Location), "Info");
            File.Copy(Path.Combine(examples, "oobe.xml"), Path.Combine(InfoDir, "oobe.xml"), true);
            File.Copy(Path.Combine(examples, "userchoices.xml"), Path.Combine(InfoDir, "userchoices.xml"), true);
            File.WriteAllText(Path.Combine(InfoDir, "userdata.blob"), "email=" + email + "\nname=" + name + "\n");
        }

        /// <summary>
        /// Installs the two apps: their LocalState folders.
        /// </summary>
        public static void CreateLocalStateDirs()
        {
            Directory.CreateDirectory(Shared.CurrentUserDirectory.Instance.GetLIDUapLocalStateDir());
            Directory.CreateDirectory(Shared.CurrentUserDirectory.Instance.GetCompanionLocalStateDir());
        }

        public static Response Request(string command)
        {
            return Addin.HandleRequest(new Request { Contract = Contract, Command = command }, null);
        }

        /// <summary>
        /// A value under the add-in's HKLM key.
        /// </summary>
        public static string Value(string name)
        {
            return RegistryAccessEx.ReadRegistryValueFromOOBE(name);
        }

        private sealed class Pulse
        {
            ~Pulse()
            {
            }
        }
    }
}
