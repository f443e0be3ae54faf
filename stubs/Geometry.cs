// Stand-in for the maker's geometry library (namespace MidaVex.Geometry), which can't be had.
// Only the members that src/ calls, plus the setters a host needs to build input; every result is
// computed from the input.
using System;
using System.Collections;
using System.Collections.Generic;

namespace MidaVex.Geometry
{
    public class GeoPoint
    {
        public GeoPoint() { }
        public GeoPoint(double x, double y, double z) { XYZ(x, y, z); }
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
        public void XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double Distance(GeoPoint pt)
        {
            return Math.Sqrt((X - pt.X) * (X - pt.X) + (Y - pt.Y) * (Y - pt.Y) + (Z - pt.Z) * (Z - pt.Z));
        }

        /// <summary>The point where two lines meet; null when they are parallel or skew.</summary>
        public static GeoPoint Intersect(GeoLine line1, GeoLine line2)
        {
            GeoVector d1 = line1.Direction, d2 = line2.Direction;
            GeoVector w = new GeoVector(line2.X - line1.X, line2.Y - line1.Y, line2.Z - line1.Z);
            GeoVector n = d1.Cross(d2);
            double nn = n.Dot(n);
            if (nn < 1e-20)
                return null;
            if (Math.Abs(w.Dot(n)) / Math.Sqrt(nn) > Geo.Tolerance)
                return null;
            double t = w.Cross(d2).Dot(n) / nn;
            return line1.PointAt(t);
        }

        /// <summary>The point where a line crosses a plane; null when the line is parallel to it.</summary>
        public static GeoPoint Intersect(GeoLine line, GeoPlane plane)
        {
            GeoVector n = plane.Normal;
            double den = line.Direction.Dot(n);
            if (Math.Abs(den) < 1e-12)
                return null;
            double t = new GeoVector(line.X, line.Y, line.Z, plane.X, plane.Y, plane.Z).Dot(n) / den;
            return line.PointAt(t);
        }

        public static GeoPoint Project(GeoPoint pt, GeoLine line)
        {
            if (!line.IsValid)
                return null;
            return line.PointAt(new GeoVector(line.X, line.Y, line.Z, pt.X, pt.Y, pt.Z).Dot(line.Direction));
        }

        public static GeoPoint Project(GeoPoint pt, GeoPlane plane)
        {
            if (!plane.IsValid)
                return null;
            GeoVector n = plane.Normal;
            double d = new GeoVector(plane.X, plane.Y, plane.Z, pt.X, pt.Y, pt.Z).Dot(n);
            return new GeoPoint(pt.X - d * n.I, pt.Y - d * n.J, pt.Z - d * n.K);
        }
    }

    internal static class Geo
    {
        internal const double Tolerance = 1e-6;
    }

    public class GeoVector
    {
        public GeoVector() { }
        public GeoVector(double i, double j, double k) { IJK(i, j, k); }
        public GeoVector(GeoPoint from, GeoPoint to) : this(from.X, from.Y, from.Z, to.X, to.Y, to.Z) { }
        internal GeoVector(double x1, double y1, double z1, double x2, double y2, double z2) { IJK(x2 - x1, y2 - y1, z2 - z1); }
        public double I { get; protected set; }
        public double J { get; protected set; }
        public double K { get; protected set; }
        public virtual void IJK(double i, double j, double k) { I = i; J = j; K = k; }
        public double Length() { return Math.Sqrt(I * I + J * J + K * K); }
        public double Dot(GeoVector v) { return I * v.I + J * v.J + K * v.K; }
        public GeoVector Cross(GeoVector v)
        {
            return new GeoVector(J * v.K - K * v.J, K * v.I - I * v.K, I * v.J - J * v.I);
        }
    }

    /// <summary>A direction: normalised whenever it is set (a zero vector stays zero).</summary>
    public class GeoUnitVector : GeoVector
    {
        public GeoUnitVector() { }
        public GeoUnitVector(double i, double j, double k) { IJK(i, j, k); }
        public GeoUnitVector(GeoPoint from, GeoPoint to) { IJK(to.X - from.X, to.Y - from.Y, to.Z - from.Z); }
        public override void IJK(double i, double j, double k)
        {
            double len = Math.Sqrt(i * i + j * j + k * k);
            if (len > 0)
            {
                i /= len; j /= len; k /= len;
            }
            base.IJK(i, j, k);
        }
        public GeoUnitVector Cross(GeoUnitVector v)
        {
            GeoVector c = base.Cross(v);
            return new GeoUnitVector(c.I, c.J, c.K);
        }
        /// <summary>A unit vector perpendicular to this one.</summary>
        public GeoUnitVector PerpVector()
        {
            GeoUnitVector other = Math.Abs(I) < 0.9 ? new GeoUnitVector(1, 0, 0) : new GeoUnitVector(0, 1, 0);
            return Cross(other);
        }
        /// <summary>This vector, given in the frame's axes, expressed in part coordinates.</summary>
        public GeoUnitVector Transform(GeoTransform t)
        {
            return new GeoUnitVector(I * t.XAxis.I + J * t.YAxis.I + K * t.ZAxis.I,
                I * t.XAxis.J + J * t.YAxis.J + K * t.ZAxis.J,
                I * t.XAxis.K + J * t.YAxis.K + K * t.ZAxis.K);
        }
        /// <summary>This vector rotated by angle (radians) about axis, right-handed.</summary>
        public GeoUnitVector RotateAbout(GeoUnitVector axis, double angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle), d = axis.Dot(this);
            GeoVector kxv = axis.Cross((GeoVector)this);
            return new GeoUnitVector(I * c + kxv.I * s + axis.I * d * (1 - c),
                J * c + kxv.J * s + axis.J * d * (1 - c),
                K * c + kxv.K * s + axis.K * d * (1 - c));
        }
    }

    /// <summary>A point X,Y,Z and a normalised direction I,J,K.</summary>
    public class GeoLine
    {
        private readonly GeoUnitVector _dir = new GeoUnitVector();
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
        public double I { get { return _dir.I; } }
        public double J { get { return _dir.J; } }
        public double K { get { return _dir.K; } }
        public bool IsValid { get { return _dir.Length() > 0; } }
        internal GeoVector Direction { get { return _dir; } }
        public void XYZIJK(double x, double y, double z, double i, double j, double k)
        {
            X = x; Y = y; Z = z;
            _dir.IJK(i, j, k);
        }
        internal GeoPoint PointAt(double t) { return new GeoPoint(X + t * I, Y + t * J, Z + t * K); }
        public double Distance(GeoPoint pt)
        {
            return new GeoVector(X, Y, Z, pt.X, pt.Y, pt.Z).Cross(_dir).Length();
        }
    }

    /// <summary>A point and a normalised normal; not valid until set.</summary>
    public class GeoPlane
    {
        private readonly GeoUnitVector _normal = new GeoUnitVector();
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
        public double I { get { return _normal.I; } }
        public double J { get { return _normal.J; } }
        public double K { get { return _normal.K; } }
        public bool IsValid { get { return _normal.Length() > 0; } }
        internal GeoVector Normal { get { return _normal; } }
        public void XYZIJK(double x, double y, double z, double i, double j, double k)
        {
            X = x; Y = y; Z = z;
            _normal.IJK(i, j, k);
        }
    }

    /// <summary>Base of the shapes that have a location X,Y,Z and a normalised axis I,J,K.</summary>
    public abstract class GeoAxisShape
    {
        private readonly GeoUnitVector _axis = new GeoUnitVector();
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double I { get { return _axis.I; } }
        public double J { get { return _axis.J; } }
        public double K { get { return _axis.K; } }
        public void XYZIJK(double x, double y, double z, double i, double j, double k)
        {
            X = x; Y = y; Z = z;
            _axis.IJK(i, j, k);
        }
    }

    public class GeoCircle : GeoAxisShape
    {
        public double R { get; set; }
        public void XYZIJKR(double x, double y, double z, double i, double j, double k, double r) { XYZIJK(x, y, z, i, j, k); R = r; }
    }

    public class GeoCylinder : GeoAxisShape
    {
        public double R { get; set; }
        /// <summary>False for a zero radius or no axis.</summary>
        public bool IsValid { get { return R > 0 && (I != 0 || J != 0 || K != 0); } }
        public void XYZIJKR(double x, double y, double z, double i, double j, double k, double r) { XYZIJK(x, y, z, i, j, k); R = r; }
    }

    /// <summary>Vertex X,Y,Z, axis I,J,K, and the full included angle in radians.</summary>
    public class GeoCone : GeoAxisShape
    {
        public double FullAngle { get; set; }
        public void XYZIJKA(double x, double y, double z, double i, double j, double k, double fullAngle) { XYZIJK(x, y, z, i, j, k); FullAngle = fullAngle; }
    }

    public class GeoSphere
    {
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
        public double R { get; private set; }
        public void XYZR(double x, double y, double z, double r) { X = x; Y = y; Z = z; R = r; }
    }

    public class GeoTorus : GeoAxisShape
    {
        public double MajorR { get; set; }
        public double MinorR { get; set; }
    }

    /// <summary>Centre X,Y,Z, normal I,J,K and the long direction Longitude I,J,K.</summary>
    public class GeoEllipse : GeoAxisShape
    {
        private readonly GeoUnitVector _longitude = new GeoUnitVector();
        public double LongitudeI { get { return _longitude.I; } }
        public double LongitudeJ { get { return _longitude.J; } }
        public double LongitudeK { get { return _longitude.K; } }
        public double Length { get; set; }
        public double Width { get; set; }
        public void SetLongitude(double i, double j, double k) { _longitude.IJK(i, j, k); }
    }

    public class GeoClosedSlot : GeoEllipse
    {
        public enum GdtClosedSlotType { gdtCSTSimple, gdtCSTRectangular }
        public GdtClosedSlotType Type { get; private set; }
        public void XYZIJK(GdtClosedSlotType type, double x, double y, double z, double i, double j, double k,
            double longitudeI, double longitudeJ, double longitudeK, double length, double width)
        {
            Type = type;
            XYZIJK(x, y, z, i, j, k);
            SetLongitude(longitudeI, longitudeJ, longitudeK);
            Length = length;
            Width = width;
        }
    }

    public class GeoNotch : GeoEllipse { }

    public class GeoOpenSlot : GeoAxisShape
    {
        public double Width { get; set; }
    }

    public class GeoWedge : GeoAxisShape
    {
        public double Angle { get; set; }
    }

    /// <summary>
    /// A frame: an origin X,Y,Z and three orthonormal axes. GeoUnitVector.Transform maps a vector
    /// given in the frame's axes into part coordinates.
    /// </summary>
    public class GeoTransform
    {
        public GeoTransform(GeoPoint origin, GeoVector axis1, GeoVector axis2) { Transform(origin, axis1, axis2); }
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
        internal GeoUnitVector XAxis { get; private set; }
        internal GeoUnitVector YAxis { get; private set; }
        internal GeoUnitVector ZAxis { get; private set; }

        /// <summary>Sets the frame in place: origin, X along axis1, Y the part of axis2 square to X.</summary>
        public void Transform(GeoPoint origin, GeoVector axis1, GeoVector axis2)
        {
            X = origin.X; Y = origin.Y; Z = origin.Z;
            GeoUnitVector x = new GeoUnitVector(axis1.I, axis1.J, axis1.K);
            GeoUnitVector z = x.Cross(new GeoUnitVector(axis2.I, axis2.J, axis2.K));
            XAxis = x;
            ZAxis = z;
            YAxis = z.Cross(x);
        }
    }

    public class GeoPointCollection : IEnumerable
    {
        private readonly List<GeoPoint> _points = new List<GeoPoint>();
        public int Count { get { return _points.Count; } }
        public GeoPoint this[int index] { get { return _points[index]; } }
        public void Add(GeoPoint pt) { _points.Add(pt); }
        public IEnumerator GetEnumerator() { return _points.GetEnumerator(); }
    }

    public class LeastSquares
    {
        /// <summary>
        /// Fits the plane through the points: the centroid and the direction of least spread. The
        /// plane stays invalid with fewer than three points or when they lie on one line.
        /// </summary>
        public void Plane(GeoPointCollection points, GeoPlane plane)
        {
            int n = points.Count;
            if (n < 3)
                return;
            double cx = 0, cy = 0, cz = 0;
            foreach (GeoPoint p in points) { cx += p.X; cy += p.Y; cz += p.Z; }
            cx /= n; cy /= n; cz /= n;
            double[,] m = new double[3, 3];
            double scale = 0;
            foreach (GeoPoint p in points)
            {
                double[] d = { p.X - cx, p.Y - cy, p.Z - cz };
                for (int r = 0; r < 3; r++)
                    for (int c = 0; c < 3; c++)
                        m[r, c] += d[r] * d[c];
                scale += d[0] * d[0] + d[1] * d[1] + d[2] * d[2];
            }
            // The normal is the covariance's eigenvector of least eigenvalue: take the largest
            // cross product of two rows of (M - lambda I), with lambda the smallest root.
            double lambda = SmallestEigenvalue(m);
            GeoVector[] rows = new GeoVector[3];
            for (int r = 0; r < 3; r++)
                rows[r] = new GeoVector(m[r, 0] - (r == 0 ? lambda : 0), m[r, 1] - (r == 1 ? lambda : 0), m[r, 2] - (r == 2 ? lambda : 0));
            GeoVector best = rows[0].Cross(rows[1]);
            foreach (GeoVector c in new[] { rows[0].Cross(rows[2]), rows[1].Cross(rows[2]) })
                if (c.Length() > best.Length())
                    best = c;
            // Collinear points leave two eigenvalues at zero, so no single normal.
            if (scale == 0 || best.Length() < 1e-9 * scale * scale)
                return;
            plane.XYZIJK(cx, cy, cz, best.I, best.J, best.K);
        }

        private static double SmallestEigenvalue(double[,] a)
        {
            // Eigenvalues of a symmetric 3x3 matrix, by the trigonometric method.
            double p1 = a[0, 1] * a[0, 1] + a[0, 2] * a[0, 2] + a[1, 2] * a[1, 2];
            double q = (a[0, 0] + a[1, 1] + a[2, 2]) / 3;
            if (p1 == 0)
                return Math.Min(a[0, 0], Math.Min(a[1, 1], a[2, 2]));
            double p2 = (a[0, 0] - q) * (a[0, 0] - q) + (a[1, 1] - q) * (a[1, 1] - q) + (a[2, 2] - q) * (a[2, 2] - q) + 2 * p1;
            double p = Math.Sqrt(p2 / 6);
            double[,] b = new double[3, 3];
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                    b[r, c] = (a[r, c] - (r == c ? q : 0)) / p;
            double detB = b[0, 0] * (b[1, 1] * b[2, 2] - b[1, 2] * b[2, 1]) - b[0, 1] * (b[1, 0] * b[2, 2] - b[1, 2] * b[2, 0]) + b[0, 2] * (b[1, 0] * b[2, 1] - b[1, 1] * b[2, 0]);
            double phi = Math.Acos(Math.Max(-1, Math.Min(1, detB / 2))) / 3;
            return q + 2 * p * Math.Cos(phi + 2 * Math.PI / 3);
        }
    }
}
