/*
 * Answers the add-in's status queries and its registration request using one PririZaImpl object
 * built in the constructor. Each query method builds one list of three key/value entries and
 * serializes it with ToJson. On success it returns true with that JSON; on any exception it
 * returns false with a JSON object that holds only the exception message. Construction copies
 * registry data first, deletes old OOBE data only if the copy succeeded, and then creates the plug
 * object whatever the copy result. DoRegistration does not use the plug; it runs
 * EventDispatcher.RunOOBEPluginAgent on the calling thread. No method reads inputJson.
 */
using OblaVan.Entry.Dispatcher;
using OblaVan.PayloadTypes.Response;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json.Linq;
using System;

namespace OblaVan.ContractHandlers
{
    public class AddinInterface : IAddinInterface
    {
        /// <summary>
        /// Set once in the constructor and read by the three query methods; nothing in this class
        /// replaces it.
        /// </summary>
        private PririZa.PririZaImpl _oobePlug;

		/// <summary>
		/// Initialize a new instance of the AddinInterface class.
		/// </summary>
        public AddinInterface(bool isDebug = false)
        {
            // The delete step runs only after a successful copy, so a failed copy keeps the old
            // data. The provider builds a new instance for each command unless a shared one is
            // set, so this copy-and-delete can run on every request.
            if (!PririZa.RegistryAccessEx.CopyRegistryFromHCURToHKLM())
            {
                Logger.Error($"Copy Registry is failed.");
            }
            else
            {
                PririZa.RegistryAccessEx.DeleteOldOOBERegistry();               
            }

             // Created even when the copy failed; that failure is only logged, never thrown.
             _oobePlug = new PririZa.PririZaImpl(isDebug);
		}

        /// <summary>
        /// RegistrationStatus comes from SuccessRegister(), IsRegistrationApplicable is always
        /// true, and DoRegistration comes from IsDoneToRegisterAction(false). The values here are
        /// booleans, while the other two query methods store the strings "true" and "false".
        /// </summary>
        public bool GetCapability(string inputJson, out string outputJson)
        {
            bool isSucceed = false;
            // Only satisfies the out parameter; both the success path and the catch overwrite it.
            outputJson = "{}";
            // Environment.TickCount counts milliseconds since system start as an int, so it wraps
            // after about 24.9 days, and two calls in the same millisecond log the same ID; it
            // only tags log lines.
            string id = System.Environment.TickCount.ToString();
            Logger.Info("ID:" + id + " GetCapability entry...");
            
            try
            {
                CapabilityResponse response = new CapabilityResponse();
                response.List = new CapabilityList[1];
                response.List[0] = new CapabilityList();
                response.List[0].Capabilities = new Capability[3];
                response.List[0].Capabilities[0] = new Capability();
                response.List[0].Capabilities[0].Key = "RegistrationStatus";
                response.List[0].Capabilities[0].Value = _oobePlug.SuccessRegister();

                response.List[0].Capabilities[1] = new Capability();
                response.List[0].Capabilities[1].Key = "IsRegistrationApplicable";
                response.List[0].Capabilities[1].Value = true;

                response.List[0].Capabilities[2] = new Capability();
                response.List[0].Capabilities[2].Key = "DoRegistration";
                response.List[0].Capabilities[2].Value = _oobePlug.IsDoneToRegisterAction(false);

                outputJson = response.ToJson();
                isSucceed = true;
            }
            catch (Exception ex)
            {
                // Only ex.Message survives. JObject.ToString() writes it as indented JSON of the
                // form {"Message": "..."}, and the false return makes the command class put this
                // text in ErrorDesc.
                JObject errorObj = new JObject
                {
                    { "Message", ex.Message }
                };
                outputJson = errorObj.ToString();

            }
            return isSucceed;
        }

        /// <summary>
        /// IsCurrentSystemRegistered and IsRegisteredbyCompanion are always "true"; only
        /// IsRegisteredbyOOBE varies, following SuccessRegister() just as RegistrationStatus does
        /// in GetCapability.
        /// </summary>
        public bool GetRegistrationStatus(string inputJson, out string outputJson)
        {
            bool isSucceed = false;
            outputJson = "{}";
            string id = System.Environment.TickCount.ToString();
            Logger.Info("ID:" + id + " GetCapability entry...");
            try
            {
                PayloadTypes.Response.SystemRegistrationResponse response = new PayloadTypes.Response.SystemRegistrationResponse();
                response.List = new PayloadTypes.Response.SettingList[1];
                response.List[0] = new PayloadTypes.Response.SettingList();
                response.List[0].Settings = new PayloadTypes.Response.Setting[3];
                response.List[0].Settings[0] = new PayloadTypes.Response.Setting();
                response.List[0].Settings[0].Key = "IsCurrentSystemRegistered";
                response.List[0].Settings[0].Value = "true";
                response.List[0].Settings[1] = new PayloadTypes.Response.Setting();
                response.List[0].Settings[1].Key = "IsRegisteredbyOOBE";
                response.List[0].Settings[1].Value = _oobePlug.SuccessRegister() ? "true" : "false";
                response.List[0].Settings[2] = new PayloadTypes.Response.Setting();
                response.List[0].Settings[2].Key = "IsRegisteredbyCompanion";
                response.List[0].Settings[2].Value = "true";
                
                outputJson = response.ToJson();
                isSucceed = true;
            }
            catch (Exception ex)
            {
                JObject errorObj = new JObject
                {
                    { "Message", ex.Message }
                };
                outputJson = errorObj.ToString();
               
            }
            return isSucceed;
        }

        /// <summary>
        /// IsOOBEProcessed uses the same IsDoneToRegisterAction(false) call as the DoRegistration
        /// capability, so both report the same state; IsMSADataReceived is always "false".
        /// </summary>
        public bool GetOOBEStatus(string inputJson, out string outputJson)
        {
            bool isSucceed = false;
            outputJson = "{}";
            string id = System.Environment.TickCount.ToString();
            Logger.Info("ID:" + id + " GetCapability entry...");

            try
            {
                PayloadTypes.Response.OOBEDataResponse response = new PayloadTypes.Response.OOBEDataResponse();
                response.List = new PayloadTypes.Response.SettingList[1];
                response.List[0] = new PayloadTypes.Response.SettingList();
                response.List[0].Settings = new PayloadTypes.Response.Setting[3];
                response.List[0].Settings[0] = new PayloadTypes.Response.Setting();
                response.List[0].Settings[0].Key = "IsOOBEProcessed";
                response.List[0].Settings[0].Value = _oobePlug.IsDoneToRegisterAction(false) ? "true":"false";
                response.List[0].Settings[1] = new PayloadTypes.Response.Setting();
                response.List[0].Settings[1].Key = "IsMSADataReceived";
                response.List[0].Settings[1].Value = "false";
                response.List[0].Settings[2] = new PayloadTypes.Response.Setting();
                response.List[0].Settings[2].Key = "IsUserConsentForRegistrationAndLIDChecked";
                response.List[0].Settings[2].Value = _oobePlug.AllowRegisterLID() ? "true" : "false";

                outputJson = response.ToJson();
                isSucceed = true;
            }
            catch (Exception ex)
            {
                JObject errorObj = new JObject
                {
                    { "Message", ex.Message }
                };
                outputJson = errorObj.ToString();                
            }
            return isSucceed;

        }

        /// <summary>
        /// outputJson becomes a plain sentence, not JSON, and is the payload on success.
        /// RunOOBEPluginAgent catches and logs every exception itself, so this returns true even
        /// when the agent fails. It first waits for any run that already holds the agent lock.
        /// </summary>
        public bool DoRegistration(string inputJson, out string outputJson)
        {
            bool isSucceed = false;
            outputJson = "{}";
            string id = System.Environment.TickCount.ToString();
            Logger.Info("ID:" + id + " DoRegistration entry...");
            try
            {
                outputJson = "Do System Registration Action";
                EventDispatcher.RunOOBEPluginAgent();
                isSucceed = true;
            }
            catch (Exception ex)
            {
                JObject errorObj = new JObject
                {
                    { "Message", ex.Message }
                };
                outputJson = errorObj.ToString();
            }
            return isSucceed;
        }
    }
}
