using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Reads and writes an element's parameters in the given display units
    /// </summary>
    public class CElementParameters
    {
        private Element m_element;

        public CElementParameters(Element element)
        {
            m_element = element;
        }

        /// <summary>
        /// On false, value is left as the caller passed it, so callers can preset a default.
        /// </summary>
        public Boolean tryGetValue(BuiltInParameter parameterId, ref double value, DisplayUnitType unitType)
        {
            return tryGetValue(m_element.get_Parameter(parameterId), ref value, unitType);
        }

        public Boolean tryGetValue(CSharedParamId sharedParamId, ref double value, DisplayUnitType unitType)
        {
            return tryGetValue(m_element.get_Parameter(sharedParamId.guid), ref value, unitType);
        }

        public Boolean setValue(BuiltInParameter parameterId, double value, DisplayUnitType unitType)
        {
            return setValue(m_element.get_Parameter(parameterId), value, unitType);
        }

        public Boolean setValue(String parameterName, double value, DisplayUnitType unitType)
        {
            return setValue(m_element.LookupParameter(parameterName), value, unitType);
        }

        public Boolean setValue(String parameterName, String value)
        {
            Parameter parameter = m_element.LookupParameter(parameterName);
            // Missing, read-only or non-string parameters give false, so Set is only called where
            // a string can be stored.
            if (parameter == null || parameter.IsReadOnly || parameter.StorageType != StorageType.String)
            {
                return false;
            }

            return parameter.Set(value);
        }

        /// <summary>
        /// Only Double storage is read; integer and element-id parameters give false. Revit keeps
        /// lengths in feet, so 1.0 stored reads as 304.8 when asked for millimetres.
        /// </summary>
        private static Boolean tryGetValue(Parameter parameter, ref double value, DisplayUnitType unitType)
        {
            if (parameter == null || parameter.StorageType != StorageType.Double)
            {
                return false;
            }

            value = UnitUtils.ConvertFromInternalUnits(parameter.AsDouble(), unitType);
            return true;
        }

        private static Boolean setValue(Parameter parameter, double value, DisplayUnitType unitType)
        {
            if (parameter == null || parameter.IsReadOnly || parameter.StorageType != StorageType.Double)
            {
                return false;
            }

            // The value is converted into internal units first, so 300 mm is stored as about 0.984
            // feet.
            return parameter.Set(UnitUtils.ConvertToInternalUnits(value, unitType));
        }
    }

    public class CElementIter
    {
        /// <summary>
        /// The elements of the given category in the document
        /// </summary>
        public static IEnumerable<Element> elements(Document document, BuiltInCategory category)
        {
            // The collector is not limited to instances, so element types of the category are
            // returned as well.
            return new FilteredElementCollector(document).OfCategory(category);
        }
    }
}
