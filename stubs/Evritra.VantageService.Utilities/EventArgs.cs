// Stand-in for the host service's power and session events.
namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    public enum PowerTrigger
    {
        OOBEresume,
        Resume
    }

    public enum SessionChangeTrigger
    {
        SessionLogon,
        SessionLogoff
    }

    public class PowerEventArgs
    {
        public PowerTrigger Trigger { get; set; }
    }

    public class SessionChangeEventArgs
    {
        public SessionChangeTrigger Trigger { get; set; }
    }
}
