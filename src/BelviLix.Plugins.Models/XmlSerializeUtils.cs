using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models
{
    public static class XmlSerializeUtils
    {
        private static readonly ConcurrentDictionary<string, XmlSerializer> serializers = new ConcurrentDictionary<string, XmlSerializer>();

        public static string SerializeObject<T>(T value, Type[] extraTypes)
        {
            using (StringWriter writer = new StringWriter())
            {
                GetSerializer(typeof(T), extraTypes).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T DeserializeObject<T>(string xml, Type[] extraTypes)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (T)GetSerializer(typeof(T), extraTypes).Deserialize(reader);
            }
        }

        /// <summary>
        /// One serializer for each type with its extra types: each new serializer with extra types loads an assembly of its own.
        /// </summary>
        private static XmlSerializer GetSerializer(Type type, Type[] extraTypes) =>
            serializers.GetOrAdd(string.Join(";", new[] { type }.Concat(extraTypes).Select(t => t.AssemblyQualifiedName)), key => new XmlSerializer(type, extraTypes));
    }

    public static class StaticUtils
    {
        /// <summary>
        /// Removes the characters Revit does not allow in parameter and family names.
        /// </summary>
        public static void RemoveIllegalRevitCharacters(ref string name)
        {
            name = Regex.Replace(name, @"[\\:{}\[\]|;<>?`~]", string.Empty);
        }
    }
}
