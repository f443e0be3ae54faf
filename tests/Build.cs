/*
 * Static helpers build the features the tests feed in. GeoPlane sets a plane from a point and a
 * normal through XYZIJK. Plane wraps one in a named GdtPlane. Hole, Block, Datums and Pattern
 * build on these to give holes along z, a six-face block, datum lists and patterns.
 */
using MidaVex.GdtAnalysis;
using MidaVex.Geometry;

namespace MidaVex.GenerativeToleranceSchemes.Tests
{
    /// <summary>Builds the input a host would hand in: planes, holes and blocks.</summary>
    internal static class Build
    {
        internal static GeoPlane GeoPlane(double x, double y, double z, double i, double j, double k)
        {
            GeoPlane p = new GeoPlane();
            p.XYZIJK(x, y, z, i, j, k);
            return p;
        }

        internal static GdtPlane Plane(string name, double x, double y, double z, double i, double j, double k)
        {
            // Every plane gets the same 10 by 10 nominal size, whatever face of the block it
            // stands for.
            GdtPlane p = new GdtPlane { Name = name, NomLength = 10, NomWidth = 10 };
            p.SetNomPlane(GeoPlane(x, y, z, i, j, k));
            return p;
        }

        /// <summary>A hole along z from z = 0 to z = depth.</summary>
        internal static GdtCylinder Hole(string name, double x, double y, double r, double depth)
        {
            GdtCylinder c = new GdtCylinder { Name = name, IsInner = true };
            GeoCylinder g = new GeoCylinder();
            // The axis runs through (x, y, 0) along +z with radius r, so the bottom plane below
            // shares its point.
            g.XYZIJKR(x, y, 0, 0, 0, 1, r);
            c.SetNomCylinder(g);
            // The top end plane faces +z at the hole's depth, while the bottom end faces -z at z =
            // 0.
            c.SetNomTop(GeoPlane(x, y, depth, 0, 0, 1));
            c.SetNomBottom(GeoPlane(x, y, 0, 0, 0, -1));
            return c;
        }

        /// <summary>
        /// A 100 x 60 x 20 block: its six planes, A the bottom, B the left, C the front.
        /// </summary>
        internal static GdtPlane[] Block()
        {
            // Each plane's point is the centre of its face and its normal points away from the
            // block, e.g. Right at x = 100 with normal +x. The first three are A, B and C, so
            // callers can take indexes 0 to 2 as datums.
            return new[]
            {
                Plane("Bottom", 50, 30, 0, 0, 0, -1), Plane("Left", 0, 30, 10, -1, 0, 0), Plane("Front", 50, 0, 10, 0, -1, 0),
                Plane("Top", 50, 30, 20, 0, 0, 1), Plane("Right", 100, 30, 10, 1, 0, 0), Plane("Back", 50, 60, 10, 0, 1, 0),
            };
        }

        internal static GdtAppliedDatumCollection Datums(params GdtFeature[] features)
        {
            GdtAppliedDatumCollection ret = new GdtAppliedDatumCollection();
            foreach (GdtFeature f in features)
                ret.Add(new GdtAppliedDatum(new GdtDatum { Feature = f, DatumIdentifier = f.Name }, GdtMCM.RFS));
            return ret;
        }

        internal static GdtPattern Pattern(params GdtFeature[] members)
        {
            GdtPattern p = new GdtPattern { Name = "Pattern" };
            foreach (GdtFeature f in members)
                p.GetSubFeatures().Add(f);
            return p;
        }
    }
}
