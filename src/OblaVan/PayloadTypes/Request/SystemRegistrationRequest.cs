/*
 * Declares a request payload carrying a SettingList array under the JSON name SettingList, typed
 * through Serialization with SystemRegistrationResponse.
 */
using OblaVan.PayloadTypes.Response;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace OblaVan.PayloadTypes.Request
{
    public sealed class SystemRegistrationRequest : Serialization<SystemRegistrationResponse>
    {
        [JsonProperty("SettingList")]
        public SettingList[] List { get; set; }
    }
}
