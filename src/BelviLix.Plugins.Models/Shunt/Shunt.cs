/*
 * Serializable shunt record under the shunt root: product identifiers, descriptions, geometry
 * model id and parameters, calculation status, primary and secondary circuits, control and
 * balancing valves and product info rows. Setters normalize the user code (random when empty, at
 * most 10 characters) and the model id (upper case, at most 29). Product identity is decided by
 * the model id plus the parsed parameter string, and Equals also requires facility and user code.
 * CalculateBValveKV writes into the shunt passed to it, not into this one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Shunt
{
    [XmlRoot("shunt")]
    public class Shunt : IEquatable<Shunt>
    {
        [XmlIgnore]
        public const double QvTolPrs = 5.0;
        [XmlIgnore]
        public const double DpTolPrs = 5.0;

        /// <summary>
        /// Starting with an empty list keeps ProductInfo non-null for a new shunt, so rows can be
        /// added before any deserialization.
        /// </summary>
        public Shunt()
        {
            ProductInfo = new List<ProductInfoItem>();
        }

        [XmlElement("plugin_ver")]
        public string PluginVersion { get; set; }
        [XmlElement("facility")]
        public string Facility { get; set; }
        [XmlElement("p_id")]
        public string ProductID
        {
            get => productID;
            set => productID = value;
        }
        [XmlElement("p_code")]
        public string ProductCode
        {
            get => productCode;
            set => productCode = value;
        }
        [XmlElement("user_code")]
        public string UserCode
        {
            get => userCode;
            set
            {
                // Null or empty input never stays empty: it becomes "Shunt" plus five characters
                // of a new GUID, ten in all. The getter returns null until this setter has run.
                if (String.IsNullOrEmpty(value))
                {
                    userCode = CreateRandomUserCode();
                    return;
                }

                // Longer codes keep their first ten characters, e.g. "HeatingShunt01" becomes
                // "HeatingShu".
                userCode = value.Length > 10 ? value.Substring(0, 10) : value;
            }
        }
        [XmlElement("manufacturer")]
        public string Manufacturer { get; set; }
        [XmlElement("desc_GBR")]
        public string DescriptionGBR { get; set; }
        [XmlElement("desc_SWE")]
        public string DescriptionSWE { get; set; }
        [XmlElement("web_link")]
        public string ProductURL { get; set; }
        [XmlElement("market_area")]
        public string MarketArea { get; set; }
        [XmlElement("geometry_key")]
        public string GeometryKey { get; set; }
        [XmlElement("qmodel_id")]
        public string QModelID
        {
            get => qmodelID;
            set
            {
                // Null input throws NullReferenceException. Upper-casing uses the current culture
                // and happens before cutting to 29 characters, so ProductDataComparison compares
                // the normalized form.
                qmodelID = value.ToUpper();
                if (qmodelID.Length > 29)
                    qmodelID = qmodelID.Substring(0, 29);
            }
        }
        [XmlElement("qmodel_params")]
        public string QModelParams { get; set; }
        [XmlElement("calc_status")]
        public short CalcStatus { get; set; }
        [XmlElement("calc_tool_data")]
        public string CalcToolData { get; set; }
        [XmlElement("prim_circuit")]
        public PrimaryCircuit PrimCircuit { get; set; }
        [XmlElement("sec_circuit")]
        public SecondaryCircuit SecCircuit { get; set; }
        [XmlElement("c_valve")]
        public ControlValve CValve { get; set; }
        [XmlElement("prim_b_valve")]
        public BalancingValve BValve { get; set; }

        [XmlArray("product_info"), XmlArrayItem(ElementName = "row")]
        public List<ProductInfoItem> ProductInfo { get; set; }

        [XmlIgnore]
        public short SizingMode { get; set; }
        [XmlIgnore]
        public string QpdFileName { get; set; }
        [XmlIgnore]
        public string Handle { get; set; }
        [XmlIgnore]
        private string qmodelID;
        [XmlIgnore]
        private string userCode;
        [XmlIgnore]
        private string productID;
        [XmlIgnore]
        private string productCode;

        public Dictionary<string, string> CreateQModelParamsDictionary()
        {
            // Parses "key=value" pairs separated by ';' and trims both sides: "A=1; B = 2" gives
            // A→1 and B→2. Any segment without exactly one '=', including the empty one left by a
            // trailing ';' or by an empty string, throws FormatException; a repeated key makes
            // Dictionary.Add throw ArgumentException.
            var properties = QModelParams.Split(';');
            var keyValuePairs = new Dictionary<string, string>();
            foreach (var propery in properties)
            {
                var keyValueSplit = propery.Split('=');
                if (keyValueSplit.Length != 2)
                    throw new FormatException($"QModelParams key value pair {propery} is malformed.");

                keyValuePairs.Add(keyValueSplit[0].Trim(), keyValueSplit[1].Trim());
            }

            return keyValuePairs;
        }

        public double DeltaT()
        {
            var supply = 0.0;
            var ret = 0.0;

            // Unlike the circuits' own DeltaT, this sets primary supply against secondary return:
            // "80" and "40" give 40. Unparsable text counts as 0, and a null circuit throws
            // NullReferenceException.
            double.TryParse(PrimCircuit.TempSupply, out supply);
            double.TryParse(SecCircuit.TempReturn, out ret);

            return Math.Abs(supply - ret);
        }

        public enum CalcStatusValue
        {
            /// <summary>
            /// ShuntService updates shunts whose status is Success or Warning and skips any other
            /// value.
            /// </summary>
            Success = 0,
            Error = 1,
            Warning = 2
        }

        public enum DeltaTMode
        {
            BySystem = 0,
            UserGiven = 1,
            PrimSupplySecReturn = 2
        }

        /// <summary>
        /// Same product means equal normalized model ids and parameter dictionaries with the same
        /// keys and identical trimmed values, in any order: "A=1;B=2" matches "B = 2;A=1", but "1"
        /// and "1.0" differ. Parameters are parsed only once the ids match, and a FormatException
        /// or ArgumentException from that parsing reaches the caller, where ShuntService turns it
        /// into a failure status.
        /// </summary>
        public bool ProductDataComparison(Shunt other)
        {
            // QModel ID should always be equal.
            if (qmodelID != other.qmodelID)
                return false;

            var myDict = this.CreateQModelParamsDictionary();
            var otherDict = other.CreateQModelParamsDictionary();
            if (myDict.Count != otherDict.Count)
                return false;

            foreach (var key in myDict.Keys)
            {
                try
                {
                    if (otherDict.ContainsKey(key))
                    {
                        var myValue = string.Empty;
                        var otherValue = string.Empty;
                        if (myDict.TryGetValue(key, out myValue) && otherDict.TryGetValue(key, out otherValue))
                        {
                            if (myValue != otherValue)
                                return false;
                        }
                        else
                            return false;
                    }
                    else
                        return false;
                }
                catch (KeyNotFoundException)
                {
                    return false;
                }
            }

            return true;
        }

        public bool Equals(Shunt other)
        {
            // On top of product identity, facility and user code must match exactly; other must
            // not be null, since its fields are read directly.
            if (ProductDataComparison(other) && (Facility == other.Facility) && (UserCode == other.UserCode))
                return true;
            else
                return false;
        }

        public void CalculateBValveKV(Shunt customerShunt_)
        {
            // Only a control valve on the primary side changes anything: the balancing valve gets
            // the driving pressure left after the control valve, and its KV follows from primary
            // flow. Example: 0.5 l/s, 30 kPa driving pressure and a 5 kPa valve drop leave 25 kPa,
            // so KV = 36 × 0.5 / 5 = 3.6. With positive flow, a zero remainder gives infinity and
            // a negative one NaN.
            if (customerShunt_.CValve.Position == (short)ControlValve.CircuitPosition.Primary)
            {
                var bValvePressureDrop = customerShunt_.PrimCircuit.DrivingPressure_kPa - customerShunt_.CValve.PressureDrop_kPa;
                customerShunt_.BValve.KV = (36 * customerShunt_.PrimCircuit.Flow_ls) / Math.Sqrt(bValvePressureDrop);
            }
        }

        /// <summary>
        /// Returns the ProductId with a possibility to decide the maximum length of the id.
        /// </summary>
        /// <param name="length">Maximum length of the ProductId. If left default or length 
        /// is greater than the ProductId length the original ProductId will be returned</param>
        /// <returns>A truncated ProductID based on the maximum length.</returns>
        public string LengthLimitedProductID(int length = 0)
        {
            // Truncation happens first, so the Siemens side marker replaces the last character of
            // the shortened id instead of being appended: "ABC123X" with length 5 becomes "ABC12",
            // then "ABC1L" when QModelParams contains "SID=L". SID=L is checked before SID=R, and
            // with an empty id the Siemens branch throws when a side marker is present.
            var retVal = productID;
            if (length > 0 && length < productID.Length)
                retVal = productID.Substring(0, length);

            StringBuilder sb = new StringBuilder(retVal);

            // Handle Left / Right version.
            if (this.Manufacturer == "Siemens")
            {
                if (this.QModelParams.Contains("SID=L"))
                {
                    sb[retVal.Length - 1] = 'L';
                    return sb.ToString();
                }
                else if (this.QModelParams.Contains("SID=R"))
                {
                    sb[retVal.Length - 1] = 'R';
                    return sb.ToString();
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the ProductCode with a possibility to decide the maximum length of the code.
        /// </summary>
        /// <param name="length">Maximum length of the ProductCode. If left default or length 
        /// is greater than the ProductCode length the original ProductCode will be returned</param>
        /// <returns>A truncated ProductCode based on the maximum length.</returns>
        public string LengthLimitedProductCode(int length = 0)
        {
            // Same truncate-then-mark steps as LengthLimitedProductID, applied to the product
            // code, e.g. "XY99A" with SID=R becomes "XY99R".
            var retVal = productCode;
            if (length > 0 && length < productCode.Length)
                retVal = productCode.Substring(0, length);

            StringBuilder sb = new StringBuilder(retVal);

            // Handle Left / Right version.
            if (this.Manufacturer == "Siemens")
            {
                if (this.QModelParams.Contains("SID=L"))
                {
                    sb[retVal.Length - 1] = 'L';
                    return sb.ToString();
                }
                else if (this.QModelParams.Contains("SID=R"))
                {
                    sb[retVal.Length - 1] = 'R';
                    return sb.ToString();
                }
            }

            return sb.ToString();
        }

        public string CreateRandomUserCode(string baseValue = "Shunt")
        {
            // The base is cut to five characters and followed by five hex digits from the start of
            // a new GUID, so "Heating" gives "Heati" plus five hex digits, and the result never
            // exceeds the ten characters UserCode keeps.
            if (baseValue.Length > 5)
                baseValue = baseValue.Substring(0, 5);

            var randomPart = Guid.NewGuid().ToString().Substring(0, 5);
            return baseValue + randomPart;
        }
    }
}
