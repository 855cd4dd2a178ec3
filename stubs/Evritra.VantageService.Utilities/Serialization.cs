// Stand-in for the host service's JSON and XML serialisation helpers.
using Newtonsoft.Json;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Evritra.VantageService.Utilities.SerializeUtil
{
    /// <summary>
    /// Base of a payload type T that serialises itself.
    /// </summary>
    public class Serialization<T>
    {
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}

namespace Evritra.VantageService.Utilities
{
    /// <summary>
    /// XML without declaration or namespaces, through XmlSerializer.
    /// </summary>
    public static class Serializer
    {
        public static string Serialize(object value)
        {
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            using (var text = new StringWriter())
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true }))
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value, namespaces);
                writer.Flush();
                return text.ToString();
            }
        }

        public static T Deserialize<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
