using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace PririZa
{
    /// <summary>
    /// The registration server's two requests, account creation and marketing opt-in, as form data,
    /// and their JSON answers. A create answer reads:
    /// {"result":"success","createlidaccount":{"status":"enabled","id":"..."},"fullnameitem":"...",
    /// "textbox":{"emailstatus":"valid","fullnamestatus":"valid"}}; a marketing answer
    /// {"email":"...","status":"enabled"}.
    /// </summary>
    public class EvritraIDData
    {
        private JObject _createResponse;
        private JObject _marketingResponse;

        /// <summary>
        /// True when the last create answer was not JSON.
        /// </summary>
        public bool EvritraIDResponseParseFailure { get; private set; }

        public string ResponseResultCreatelidaccountStatus
        {
            get { return (string)_createResponse?.SelectToken("createlidaccount.status"); }
        }

        public string ResponseResultCreatelidaccountId
        {
            get { return (string)_createResponse?.SelectToken("createlidaccount.id"); }
        }

        public string ResponseResultFullnameitem
        {
            get { return (string)_createResponse?.SelectToken("fullnameitem"); }
        }

        /// <summary>
        /// The create request: both blobs in base64, the page version, the system values and the
        /// client's fields, with a resend flag once SetReSendMarking has run.
        /// </summary>
        public string BuildCreateParameterString_v2(byte[] userData, byte[] sessionKey, string pageVersion, string firstBootTime, string lastBootTime)
        {
            SystemInfo sysInfo = SystemInfo.GetInstance();
            return ToForm(new Dictionary<string, string>
            {
                { "userdata", Convert.ToBase64String(userData ?? new byte[0]) },
                { "sessionkey", Convert.ToBase64String(sessionKey ?? new byte[0]) },
                { "pageversion", pageVersion },
                { "model", sysInfo.ModelNumber },
                { "serial", sysInfo.SerialNumber },
                { "brand", sysInfo.Brand },
                { "subbrand", sysInfo.Subbrand },
                { "family", sysInfo.Family },
                { "deviceid", sysInfo.DeviceId },
                { "deviceidtype", EvritraIDConstants.DefaultDeviceIDType },
                { "os", sysInfo.Os },
                { "locale", sysInfo.Locale },
                { "country", sysInfo.Country },
                { "geoid", sysInfo.LoationGeoId },
                { "version", sysInfo.OobeVersion },
                { "lang", EvritraIDConstants.DefaultLang },
                { "source", EvritraIDConstants.DefaultSource },
                { "autologin", EvritraIDConstants.DefaultAutoLogin },
                { "realm", EvritraIDConstants.DefaultRealm },
                { "firstboot", firstBootTime },
                { "lastboot", lastBootTime },
                { "resend", RegistryAccessEx.IsKeyValueTrueInOOBE("OOBEResend") ? "true" : "false" }
            });
        }

        /// <summary>
        /// Marks the next create requests as a resend of the preload data.
        /// </summary>
        public void SetReSendMarking()
        {
            RegistryAccessEx.SetRegistryValueInOOBE("OOBEResend", "true");
        }

        public void SetCreateEvritraIDResponse(string body)
        {
            _createResponse = Parse(body);
            EvritraIDResponseParseFailure = _createResponse == null;
        }

        /// <summary>
        /// The result label, one of MetricsConstants' OOBECOMPLETE* values.
        /// </summary>
        public string GetResponseLIDResult()
        {
            return (string)_createResponse?.SelectToken("result");
        }

        public string GetResponseResultAccountID()
        {
            return ResponseResultCreatelidaccountId;
        }

        public string GetOOBEFullNameInResponse()
        {
            return ResponseResultFullnameitem;
        }

        /// <summary>
        /// Whether the e-mail was valid, invalid or empty; "empty" without an answer.
        /// </summary>
        public string GetResponseTextboxEmailStatus()
        {
            return (string)_createResponse?.SelectToken("textbox.emailstatus") ?? MetricsConstants.OOBECOMPLETEEMPTY;
        }

        public string GetResponseTextboxFullNameStatus()
        {
            return (string)_createResponse?.SelectToken("textbox.fullnamestatus") ?? MetricsConstants.OOBECOMPLETEEMPTY;
        }

        public bool IsResponseResultSuccessRegistration()
        {
            return GetResponseLIDResult() == MetricsConstants.OOBECOMPLETESUCCESS;
        }

        public bool IsResponseResultEmailGov()
        {
            return GetResponseLIDResult() == MetricsConstants.OOBECOMPLETEFAILGOVERNMENT;
        }

        public bool IsResponseResultRegistrationAlreadyExists()
        {
            return GetResponseLIDResult() == MetricsConstants.OOBECOMPLETEFAILEXISTS;
        }

        /// <summary>
        /// True when the answer could not be read or reports a failure or an invalid e-mail.
        /// </summary>
        public bool IsResponseResultErrorRegistration()
        {
            string result = GetResponseLIDResult();
            return EvritraIDResponseParseFailure || result == MetricsConstants.OOBECOMPLETEFAIL
                || result == MetricsConstants.OOBECOMPLETEFORMATINVALIDEMAIL;
        }

        /// <summary>
        /// Keeps a note of the last create answer, in the registry value CreateLIDResponse.
        /// </summary>
        public void SaveCreateLIDResponse(string text)
        {
            RegistryAccessEx.SetRegistryValueInOOBE("CreateLIDResponse", text);
        }

        public void SaveRegisterDevice()
        {
            RegistryAccessEx.SetRegistryValueInOOBE("RegistrationDevice", "true");
        }

        /// <summary>
        /// The marketing opt-in request: the e-mail, the user id and the consent.
        /// </summary>
        public string BuildMarketingOptParameter(string email, string userId, string consent, string pageVersion)
        {
            return ToForm(new Dictionary<string, string>
            {
                { "email", email },
                { "userid", userId },
                { "consent", consent },
                { "pageversion", pageVersion },
                { "lang", EvritraIDConstants.DefaultLang },
                { "source", EvritraIDConstants.DefaultSource },
                { "realm", EvritraIDConstants.DefaultRealm }
            });
        }

        public void ParseMarketingOptResponse(string body)
        {
            _marketingResponse = Parse(body);
        }

        /// <summary>
        /// True when the server took the opt-in, so the same e-mail need not be sent again.
        /// </summary>
        public bool IsResponseResultMarketingOptResend()
        {
            return !string.IsNullOrEmpty(GetResponseMarketOptEmail());
        }

        public string GetResponseMarketOptEmail()
        {
            return (string)_marketingResponse?["email"];
        }

        public string GetResponseMarketOptStatus()
        {
            return (string)_marketingResponse?["status"];
        }

        private static JObject Parse(string body)
        {
            try
            {
                return JObject.Parse(body);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string ToForm(Dictionary<string, string> fields)
        {
            return string.Join("&", fields.Select(field => field.Key + "=" + HttpUtility.UrlEncode(field.Value)));
        }
    }
}
