/*
 * Air device product holding a list of variants, one of them marked selected. The accessors find
 * that variant and read or write its id, its user code and its "ALL" product code, and the collar
 * length is parsed from its geometry parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Ventilation
{
    [XmlRoot("air_device")]
    public class AirDevice : VentilationProduct
    {
        public AirDevice()
        {
            Variants = new List<AirDeviceVariant>();
            VariantSizeIndex = 0;
            // Set before deserialization; DBCommon marks it XmlIgnore, so loaded objects keep this
            // value.
            InstallationDefinition = "WB";
        }

        [XmlArray("variants"), XmlArrayItem(ElementName = "variant")]
        public List<AirDeviceVariant> Variants { get; set; }
        [XmlIgnore] public uint VariantSizeIndex { get; set; }

        /// <summary>
        /// Picks the first variant whose Selected is exactly "1" and returns -1 when none is, so
        /// the indexing accessors below then throw ArgumentOutOfRangeException.
        /// </summary>
        public int GetSelectedVariantIndex() => Variants.FindIndex(variant => variant.Selected == "1");

        public string GetSelectedVariantUserCode() => Variants[GetSelectedVariantIndex()].UserCode;

        public int GetSelectedVariantProductCodeAllIndex() => Variants[GetSelectedVariantIndex()].ProductCodes.FindIndex(prodCode => prodCode.Area == "ALL");

        public string GetSelectedVariantProductCodeAll()
        {
            var selIndex = GetSelectedVariantIndex();
            var prodCodeAllIndex = Variants[selIndex].ProductCodes.FindIndex(prodCode => prodCode.Area == "ALL");
            return Variants[selIndex].ProductCodes[prodCodeAllIndex].Value;
        }

        public string GetSelectedVariantId() => Variants[GetSelectedVariantIndex()].ID;

        public void SetSelectedVariantId(string id) => Variants[GetSelectedVariantIndex()].ID = id;

        /// <summary>
        /// Same scheme as Shunt.CreateRandomUserCode; the default base gives "AirD" plus five hex
        /// digits.
        /// </summary>
        public string CreateRandomUserCode(string baseValue = "AirD")
        {
            if (baseValue.Length > 5)
                baseValue = baseValue.Substring(0, 5);

            var randomPart = Guid.NewGuid().ToString().Substring(0, 5);
            return baseValue + randomPart;
        }

        public uint GetCollarLengthFromQmodelParams()
        {
            var returnValue = (uint)0;
            try
            {
                var param = Variants[GetSelectedVariantIndex()].GeometryModelParams;
                // Reads the number between "CL=" and the next ';': "D=125;CL=40;H=2" gives 40.
                // Without "CL=", IndexOf's -1 plus 3 falls below 3 and the method returns 0. A
                // value with no ';' after it, or having no selected variant, throws and is caught;
                // a non-numeric value fails TryParse. All of these return 0.
                var firstCLIndex = param.IndexOf("CL=", StringComparison.InvariantCulture) + "CL=".Length;
                if (firstCLIndex < "CL=".Length)
                    return returnValue;
                var lastCLIndex = param.IndexOf(";", firstCLIndex, StringComparison.InvariantCulture);
                if (!uint.TryParse(param.Substring(firstCLIndex, lastCLIndex - firstCLIndex), out returnValue))
                    returnValue = 0;

                return returnValue;
            }
            catch (Exception)
            {
                return returnValue;
            }
        }
    }
}
