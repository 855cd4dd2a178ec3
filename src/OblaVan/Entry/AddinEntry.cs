using System;
using System.ComponentModel.Composition;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.SerializeUtil;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using OblaVan.PayloadTypes;
using System.Collections.Concurrent;
using OblaVan.Shared;
using OblaVan.PayloadTypes.Request;
using OblaVan.PayloadTypes.Response;
using System.Threading;
using System.Reflection;
using Evritra.VantageService.Utilities;
using LogUtil = Evritra.VantageService.Utilities.LogUtil;
using OblaVan.Entry.Dispatcher;
using System.Timers;

namespace OblaVan.Entry
{
    [Export(typeof(Evritra.Vantage.Addin.IAddin))]
    public class AddinEntry : AddinBase
    {
        /// <summary>
        /// Written on request and event calls and read in the timer callback. It stays at
        /// DateTime.MinValue until the first request or event, so a first tick that comes before
        /// any activity already counts as idle and exits.
        /// </summary>
        DateTime _lastActiveTime;
        readonly System.Timers.Timer _timer = new System.Timers.Timer();

        /// <summary>
        /// The resolve hook only affects loads that fail after it is registered, so it is installed
        /// before the timer starts and before any request can run.
        /// </summary>
        public AddinEntry() : base()
        {
            RedirectAssembly("Evritra.CertificateValidation", new Version("3.1.21.0"), "b04ebfc38422c91a");
            SetupTimer();
        }

        public override string Name
        {
            get
            {
                return "OblaVan";
            }
        }

        /// <summary>
        /// The timestamp is updated before dispatching, so a long-running request counts as
        /// activity from the moment it arrives.
        /// </summary>
        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            _lastActiveTime = DateTime.Now;

            return RequestDispatcher.HandleRequest(req, progressCallback);
        }

        public override void OnPowerEvent(Evritra.VantageService.Utilities.EventHub.EventArgs.PowerEventArgs eventArgs)
        {
            _lastActiveTime = DateTime.Now;
            EventDispatcher.OnPowerEvent(eventArgs);
        }

        public override void OnSessionChange(Evritra.VantageService.Utilities.EventHub.EventArgs.SessionChangeEventArgs eventArgs)
        {
            _lastActiveTime = DateTime.Now;
            EventDispatcher.OnSessionChange(eventArgs);
        }

        /// <summary>
        /// Registers a one-shot AssemblyResolve handler. Only a failed load whose simple name
        /// equals shortName is redirected, and the handler removes itself before loading. Later
        /// failures of that name therefore go through normal resolution.
        /// </summary>
        public void RedirectAssembly(string shortName, Version targetVersion, string publicKeyToken)
        {
            // Declared as null first so the anonymous method can refer to its own delegate when it
            // unsubscribes.
            ResolveEventHandler handler = null;
            handler =
                delegate (object sender, ResolveEventArgs args)
                {
                    AssemblyName requestedAssembly = new AssemblyName(args.Name);

                    // Matching is on simple name only, so a request for any version, culture or
                    // token of that name is redirected.
                    if (requestedAssembly.Name != shortName)
                    {
                        // Not the assembly we're looking to redirect, return null so normal resolution can continue.
                        return null;
                    }

                    string from = args.RequestingAssembly == null ? "(unknown)" : args.RequestingAssembly.FullName;

                    LogUtil.Logger.Debug("Redirecting assembly load of " + args.Name +
                            ",\tloaded by " + from);

                    // Modify the target version of the assembly.
                    requestedAssembly.Version = targetVersion;

                    // Create a new PublicKeyToken
                    requestedAssembly.SetPublicKeyToken(new AssemblyName("x, PublicKeyToken=" + publicKeyToken).GetPublicKeyToken());

                    // Load the specified assembly using the modifications we make with the requestedAssembly object.
                    requestedAssembly.CultureInfo = System.Globalization.CultureInfo.InvariantCulture;
                    // Unsubscribing before Assembly.Load keeps a failing load of the rewritten
                    // name from re-entering this same handler.
                    AppDomain.CurrentDomain.AssemblyResolve -= handler;
                    return Assembly.Load(requestedAssembly);
                };
            AppDomain.CurrentDomain.AssemblyResolve += handler;
        }

        private void SetupTimer()
        {
            // 60 * 1000 milliseconds gives one check per minute. With the ten-minute limit below,
            // exit happens between ten and eleven minutes after the last activity.
            _timer.Interval = 60 * 1000;
            _timer.Enabled = true;
            _timer.Elapsed += Timer_Elapsed;
            _timer.Start();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Example: last activity at 10:00 makes 10:10 the limit. A tick at 10:10:30 finds
            // 10:10 earlier than now and exits, while a tick at 10:09:45 does nothing.
            if (_lastActiveTime.AddMinutes(10) < DateTime.Now)
            {
                LogUtil.Logger.Info("OblaVan: idle timeout, addin exit");
                Evritra.VantageService.Utilities.Addin.AddinEnvironment.Exit();
                return;
            }
        }
    }
}
