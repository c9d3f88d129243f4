/*
 * Keeps a model's named properties as string attributes in a list, with typed reads and writes by
 * id that always use the invariant culture, so stored numbers read the same on any machine.
 * Document entries and the geometry model text are plain holders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.AHU
{
    public class ModelProperty
    {
        [XmlAttribute("id")] public string ID { get; set; }
        [XmlAttribute("description")] public string Description { get; set; }
        [XmlAttribute("unit")] public string Unit { get; set; }
        [XmlAttribute("value")] public string Value { get; set; }
        [XmlAttribute("visibility")] public string Visibility { get; set; }

        /// <summary>
        /// Strings come back as stored, with null read as empty; other types parse the text as a
        /// double first, so "2.6" read as int gives 3, and a null value throws.
        /// </summary>
        public T GetValue<T>()
        {
            if (typeof(T) == typeof(string))
                return (T)(object)(Value ?? string.Empty);

            return (T)Convert.ChangeType(double.Parse(Value, NumberStyles.Any, CultureInfo.InvariantCulture), typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class ModelProperties : List<ModelProperty>
    {
        public T GetPropertyValue<T>(string id, T defaultValue = default(T))
        {
            // Only the first property with the id is used; later duplicates are ignored.
            var property = Find(p => p.ID == id);
            // Any failure of the conversion (null, unparsable or overflowing text) gives the
            // default instead of an exception.
            try
            {
                return property != null ? property.GetValue<T>() : defaultValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// A missing property is added with its id as its description; the value is written in the
        /// invariant culture, so 1.5 is stored as "1.5".
        /// </summary>
        public void SetPropertyValue<T>(string id, T value)
        {
            var property = Find(p => p.ID == id);
            if (property == null)
            {
                property = new ModelProperty { ID = id, Description = id };
                Add(property);
            }

            property.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Only the text "true" in any letter case counts as visible; a missing property counts as
        /// hidden.
        /// </summary>
        public bool GetVisibility(string id) =>
            Exists(p => p.ID == id && string.Equals(p.Visibility, "true", StringComparison.OrdinalIgnoreCase));
    }

    public class DocumentProperty
    {
        [XmlAttribute("description")] public string Description { get; set; }
        [XmlAttribute("type")] public string Type { get; set; }
        [XmlText] public string Content { get; set; }
    }

    public class DocumentProperties : List<DocumentProperty>
    {
    }

    public class GmModel
    {
        public string Model { get; set; }
    }
}
