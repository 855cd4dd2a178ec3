using Evritra.Vantage.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Newtonsoft.Json;
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Threading;

namespace AddinHost
{
    /// <summary>
    /// Does the host's part: imports the add-in beside this program, then gives it what the
    /// arguments say, once.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            using (new Timer(_ => { new FinalizerPulse(); GC.Collect(0); }, null, 100, 100))
            using (var catalog = new DirectoryCatalog(folder, "OblaVan.dll"))
            using (var container = new CompositionContainer(catalog))
            {
                IAddin addin = container.GetExportedValue<IAddin>();
                switch (args.Length > 1 ? args[0] : string.Empty)
                {
                    case "request":
                        var request = new Request { Contract = args[1], Command = args.Length > 2 ? args[2] : null, Payload = args.Length > 3 ? args[3] : null };
                        Console.WriteLine(JsonConvert.SerializeObject(addin.HandleRequest(request, null)));
                        return 0;
                    case "power":
                        addin.OnPowerEvent(new PowerEventArgs { Trigger = (PowerTrigger)Enum.Parse(typeof(PowerTrigger), args[1]) });
                        return 0;
                    case "session":
                        addin.OnSessionChange(new SessionChangeEventArgs { Trigger = (SessionChangeTrigger)Enum.Parse(typeof(SessionChangeTrigger), args[1]) });
                        return 0;
                    default:
                        Console.Error.WriteLine("usage: AddinHost.exe request <Contract> <Command> [Payload] | power <PowerTrigger> | session <SessionChangeTrigger>");
                        return 2;
                }
            }
        }

        /// <summary>
        /// Mono 6.8 loses a wake-up when two threads wait in GC.WaitForPendingFinalizers at once, as
        /// the add-in's two OOBEInfo loads may; collecting one of these every 100 ms ends such a wait.
        /// </summary>
        private sealed class FinalizerPulse
        {
            ~FinalizerPulse()
            {
            }
        }
    }
}
