using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models
{
    public static class XmlSerializeUtils
    {
        public static string SerializeObject<T>(T value, Type[] extraTypes)
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(T), extraTypes).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T DeserializeObject<T>(string xml, Type[] extraTypes)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T), extraTypes).Deserialize(reader);
            }
        }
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
