// Stand-in for the host CAD's API: points and vectors.
using System;

namespace TFlex.Model.Model3D.Geometry
{
    public class BasePoint3D
    {
        public BasePoint3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public double Distance(BasePoint3D other)
        {
            double dx = X - other.X, dy = Y - other.Y, dz = Z - other.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }

    public class Point3D : BasePoint3D
    {
        public Point3D(double x, double y, double z) : base(x, y, z)
        {
        }

        public Point3D(BasePoint3D point) : base(point.X, point.Y, point.Z)
        {
        }

        public static Point3D operator *(Point3D point, double factor) => new Point3D(point.X * factor, point.Y * factor, point.Z * factor);
    }

    /// <summary>Only handed to the view, which the stand-in does not render.</summary>
    public struct FloatVector
    {
        public FloatVector(BasePoint3D point)
        {
        }
    }
}
