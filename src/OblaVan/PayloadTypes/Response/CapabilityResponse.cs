/*
 * Defines the capability payload: a response holding lists of capabilities, each a key with a
 * boolean value, mapped for both JSON and XML.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace OblaVan.PayloadTypes.Response
{
    [XmlRoot(ElementName = "CapabilityResponse", Namespace = null)]
    public class CapabilityResponse : Serialization<CapabilityResponse>
    {
        [JsonProperty("CapabilityList")]
        [XmlElement(ElementName = "CapabilityList")]
        public CapabilityList[] List { get; set; }
    }

    public class CapabilityList
    {
        [JsonProperty("Capability")]
        [XmlElement(ElementName = "Capability")]
        public Capability[] Capabilities { get; set; }
    }

    public class Capability
    {
        [JsonProperty("Key")]
        [XmlAttribute(AttributeName = "key")]
        public string Key { get; set; }

        /// <summary>
        /// In XML the key becomes an attribute and the boolean becomes the element text, for
        /// example a Capability element with a key attribute and the text true.
        /// </summary>
        [JsonProperty("Value")]
        [XmlText]
        public bool Value { get; set; }
    }
}
