/*
 * Starts the OOBE plug-in agent after a power event with the OOBEresume trigger, after a session
 * logon, or on a direct call from DoRegistration. All three paths go through RunOOBEPluginAgent.
 * Its single static lock makes overlapping triggers run one after another, and each caller blocks
 * until its own run ends.
 */
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using System;

namespace OblaVan.Entry.Dispatcher
{
    public static class EventDispatcher
    {
        private static readonly Object _locker = new Object();
        public static void OnPowerEvent(Evritra.VantageService.Utilities.EventHub.EventArgs.PowerEventArgs eventArgs)
        {
            if (eventArgs.Trigger == PowerTrigger.OOBEresume)
            {
                RunOOBEPluginAgent();
            }
        }
        public static void OnSessionChange(Evritra.VantageService.Utilities.EventHub.EventArgs.SessionChangeEventArgs eventArgs)
        {
            if (eventArgs.Trigger == SessionChangeTrigger.SessionLogon)
            {
                RunOOBEPluginAgent();
            }

        }
        public static void RunOOBEPluginAgent()
        {

            try
            {
                lock (_locker)
                {
                    // The agent is built before the first-launch check, so it is created even when
                    // the method returns early.
                    PririZaPluginAgent agent = new PririZaPluginAgent(false);
            	// On first launch the launch tag is written before the user-choices XML is
            	// checked. When that file is absent the method returns without processing; the
            	// lock is released on that return.
            	if (PririZa.RegistryAccessEx.IsFirstLaunch())
            	{
                		//Create reg info for handle OOBE status
                		PririZa.RegistryAccessEx.SetLaunchTag();
                		if (!PririZa.OOBEInfo.UserChoicesXMLExists())
                		{
                    		//there have not to respond to event.
                    		return;
                		}
            	}
      
            Logger.Info("Start to OOBE processing...,"); 
            agent.DoOOBEProcess();
            }
            }catch(Exception e)
            {
                // Every exception, including one from building the agent, is logged here and
                // swallowed, so callers never see a failure.
                Logger.Fatal("Unable to respond to event: "+e.Message);
            }
        }
    }
}
