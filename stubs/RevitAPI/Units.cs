// Stand-in for Autodesk Revit's API: parameter types, units and their conversion to Revit's internal units.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public enum ParameterType
    {
        Invalid,
        Text,
        Integer,
        Length,
        URL,
        YesNo,
        FamilyType,
        HVACAirflow,
        HVACPressure,
        PipeSize,
        ElectricalPotential,
        NumberOfPoles,
        LoadClassification,
        WireSize
    }

    public enum DisplayUnitType
    {
        DUT_MILLIMETERS,
        DUT_LITERS_PER_SECOND,
        DUT_CUBIC_METERS_PER_HOUR,
        DUT_CUBIC_METERS_PER_SECOND,
        DUT_PASCALS
    }

    public enum StorageType
    {
        Integer,
        Double,
        String,
        ElementId
    }

    public static class UnitUtils
    {
        // Display units in one internal unit: feet, cubic feet per second, kg/(ft s2).
        private static readonly Dictionary<DisplayUnitType, double> perInternalUnit = new Dictionary<DisplayUnitType, double>
        {
            { DisplayUnitType.DUT_MILLIMETERS, 304.8 },
            { DisplayUnitType.DUT_LITERS_PER_SECOND, 28.316846592 },
            { DisplayUnitType.DUT_CUBIC_METERS_PER_HOUR, 0.028316846592 * 3600 },
            { DisplayUnitType.DUT_CUBIC_METERS_PER_SECOND, 0.028316846592 },
            { DisplayUnitType.DUT_PASCALS, 1 / 0.3048 }
        };

        public static double ConvertToInternalUnits(double value, DisplayUnitType displayUnit) => value / Factor(displayUnit);

        public static double ConvertFromInternalUnits(double value, DisplayUnitType displayUnit) => value * Factor(displayUnit);

        private static double Factor(DisplayUnitType displayUnit)
        {
            // A display unit missing from the table throws here, unlike Revit, which also converts
            // units this table lacks.
            if (!perInternalUnit.ContainsKey(displayUnit))
                throw new Autodesk.Revit.Exceptions.ArgumentException("Unsupported display unit " + displayUnit);
            return perInternalUnit[displayUnit];
        }
    }

    public static class LabelUtils
    {
        private static readonly Dictionary<ParameterType, string> labels = new Dictionary<ParameterType, string>
        {
            { ParameterType.Text, "Text" },
            { ParameterType.Integer, "Integer" },
            { ParameterType.Length, "Length" },
            { ParameterType.URL, "URL" },
            { ParameterType.HVACAirflow, "Air Flow" },
            { ParameterType.HVACPressure, "Pressure" },
            { ParameterType.PipeSize, "Pipe Size" },
            { ParameterType.ElectricalPotential, "Electrical Potential" }
        };

        /// <summary>
        /// A parameter type missing from the table, such as YesNo, throws KeyNotFoundException,
        /// unlike Revit, which returns a label for it.
        /// </summary>
        public static string GetLabelFor(ParameterType parameterType) => labels[parameterType];
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ArgumentException : System.ArgumentException
    {
        public ArgumentException(string message) : base(message) { }
    }

    public class InvalidOperationException : System.InvalidOperationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }

    public class OperationCanceledException : System.OperationCanceledException
    {
        public OperationCanceledException(string message) : base(message) { }
    }
}
