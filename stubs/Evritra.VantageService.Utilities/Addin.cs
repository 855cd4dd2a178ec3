// Stand-in for the host service's add-in SDK: the add-in contract, its base class and the
// environment that the host hands to an add-in.
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Evritra.Vantage.Addin
{
    /// <summary>
    /// What the host calls on an add-in that it imported through MEF.
    /// </summary>
    public interface IAddin
    {
        string Name { get; }

        Response HandleRequest(Request req, Action<Response> progressCallback);

        void OnPowerEvent(PowerEventArgs eventArgs);

        void OnSessionChange(SessionChangeEventArgs eventArgs);
    }
}

namespace Evritra.VantageService.Utilities.Addin
{
    /// <summary>
    /// Base of an add-in; the events do nothing unless the add-in overrides them.
    /// </summary>
    public abstract class AddinBase : Evritra.Vantage.Addin.IAddin
    {
        public abstract string Name { get; }

        public abstract Response HandleRequest(Request req, Action<Response> progressCallback);

        public virtual void OnPowerEvent(PowerEventArgs eventArgs)
        {
        }

        public virtual void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
        }
    }

    /// <summary>
    /// The add-in's settings and process, as the host gives them.
    /// </summary>
    public static class AddinEnvironment
    {
        /// <summary>
        /// String settings from &lt;name&gt;.json; null until Setup finds that file.
        /// </summary>
        public static Dictionary<string, string> CloudSettings { get; private set; }

        /// <summary>
        /// Loads the settings from &lt;name&gt;.json beside the add-in's assembly.
        /// </summary>
        public static void Setup(string name)
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(AddinEnvironment).Assembly.Location), name + ".json");
            CloudSettings = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : null;
        }

        /// <summary>
        /// Ends the add-in's process.
        /// </summary>
        public static void Exit()
        {
            Environment.Exit(0);
        }
    }
}
