// Stand-in for Autodesk Revit's API: points, transforms, curves, planes and locations (no geometry engine).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public static readonly XYZ Zero = new XYZ(0, 0, 0);
        public static readonly XYZ BasisX = new XYZ(1, 0, 0);
        public static readonly XYZ BasisZ = new XYZ(0, 0, 1);

        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double DistanceTo(XYZ other) => (this - other).GetLength();
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public double DotProduct(XYZ other) => X * other.X + Y * other.Y + Z * other.Z;
        public XYZ CrossProduct(XYZ other) => new XYZ(Y * other.Z - Z * other.Y, Z * other.X - X * other.Z, X * other.Y - Y * other.X);

        /// <summary> The angle from this vector to the other, counterclockwise about the normal, 0 to 2 pi. </summary>
        public double AngleOnPlaneTo(XYZ right, XYZ normal)
        {
            double angle = Math.Atan2(CrossProduct(right).DotProduct(normal), DotProduct(right));
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator *(XYZ a, double factor) => new XYZ(a.X * factor, a.Y * factor, a.Z * factor);

        public override string ToString() => "(" + X + ", " + Y + ", " + Z + ")";
    }

    /// <summary> A rotation about the Z axis followed by a translation. </summary>
    public class Transform
    {
        internal Transform(XYZ origin, double angle)
        {
            Origin = origin;
            Angle = angle;
        }

        public XYZ Origin { get; }
        internal double Angle { get; }
        public XYZ BasisX => new XYZ(Math.Cos(Angle), Math.Sin(Angle), 0);
        public XYZ BasisY => new XYZ(-Math.Sin(Angle), Math.Cos(Angle), 0);

        public Transform Inverse => new Transform(Rotate(Origin, -Angle) * -1, -Angle);

        public XYZ OfPoint(XYZ point) => Rotate(point, Angle) + Origin;

        private static XYZ Rotate(XYZ p, double angle) =>
            new XYZ(p.X * Math.Cos(angle) - p.Y * Math.Sin(angle), p.X * Math.Sin(angle) + p.Y * Math.Cos(angle), p.Z);
    }

    public abstract class Curve
    {
    }

    public class Line : Curve
    {
        private Line(XYZ start, XYZ end)
        {
            Start = start;
            End = end;
        }

        public XYZ Start { get; }
        public XYZ End { get; }

        /// <summary>
        /// Any two points are accepted, even equal ones, while Revit throws when the points are
        /// closer than its short-curve tolerance.
        /// </summary>
        public static Line CreateBound(XYZ start, XYZ end) => new Line(start, end);
    }

    /// <summary> A closed loop of curves. </summary>
    public class CurveArray : IEnumerable<Curve>
    {
        private readonly List<Curve> curves = new List<Curve>();

        public void Append(Curve curve) => curves.Add(curve);

        public IEnumerator<Curve> GetEnumerator() => curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary> The loops of a profile. </summary>
    public class CurveArrArray : IEnumerable<CurveArray>
    {
        private readonly List<CurveArray> loops = new List<CurveArray>();

        public void Append(CurveArray curveArray) => loops.Add(curveArray);

        public IEnumerator<CurveArray> GetEnumerator() => loops.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Plane
    {
        private Plane() { }

        /// <summary>
        /// Both arguments are dropped and the plane keeps no normal or origin, unlike Revit's
        /// Plane.
        /// </summary>
        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin) => new Plane();
    }

    public class LocationPoint : Location
    {
        internal LocationPoint(XYZ point) { Point = point; }

        public XYZ Point { get; internal set; }
        public double Rotation { get; private set; }

        /// <summary> Rotates about a vertical axis through the point (the stand-in places elements on plans only). </summary>
        public bool Rotate(Line axis, double angle)
        {
            // Only the sign of the axis direction's Z counts and Point never moves, even for an
            // axis away from it, around which Revit would swing the point.
            double sign = (axis.End - axis.Start).Z < 0 ? -1 : 1;
            Rotation += sign * angle;
            return true;
        }
    }
}
