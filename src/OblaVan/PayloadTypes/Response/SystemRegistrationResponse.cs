/*
 * Defines key/value setting payloads shared by several root types. Each root holds SettingList
 * arrays of Setting items, where Key maps to an XML attribute and Value to the element text. The
 * roots differ only in their XML root name and in whether they derive from Serialization.
 * SystemRegistrationResponse and OOBEDataResponse do; the other two do not.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace OblaVan.PayloadTypes.Response
{
    [XmlRoot(ElementName = "SystemRegistrationResponse", Namespace = null)]
    public class SystemRegistrationResponse : Serialization<SystemRegistrationResponse>
    {
        [JsonProperty("SettingList")]
        [XmlElement(ElementName = "SettingList")]
        public SettingList[] List { get; set; }
    }

    public class SettingList
    {
        [JsonProperty("Setting")]
        [XmlElement(ElementName = "Setting")]
        public Setting[] Settings { get; set; }
    }

    /// <summary>
    /// Value is a string, so booleans in these payloads travel as text, such as "true" or "false".
    /// </summary>
    public class Setting
    {
        [JsonProperty("Key")]
        [XmlAttribute(AttributeName = "key")]
        public string Key { get; set; }

        [JsonProperty("Value")]
        [XmlText]
        public string Value { get; set; }
    }

    [XmlRoot(ElementName = "OOBEDataResponse", Namespace = null)]
    public class OOBEDataResponse : Serialization<OOBEDataResponse>
    {
        [JsonProperty("SettingList")]
        [XmlElement(ElementName = "SettingList")]
        public SettingList[] List { get; set; }
    }

    /// <summary>
    /// Separate from the SystemRegistrationRequest class in the Request namespace. This one has an
    /// XML root and no Serialization base.
    /// </summary>
    [XmlRoot(ElementName = "SystemRegistrationRequest", Namespace = null)]
    public class SystemRegistrationRequest
    {
        [JsonProperty("SettingList")]
        [XmlElement(ElementName = "SettingList")]
        public SettingList[] List { get; set; }
    }

    /// <summary>
    /// The shape that PririZaPluginAgent builds and writes out, and into which it deserializes
    /// uap.xml.
    /// </summary>
    [XmlRoot(ElementName = "UAPOOBEDataResponse", Namespace = null)]
    public class UAPOOBEDataResponse
    {
        [JsonProperty("SettingList")]
        [XmlElement(ElementName = "SettingList")]
        public SettingList[] List { get; set; }
    }
}
