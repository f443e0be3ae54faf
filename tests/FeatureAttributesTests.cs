/*
 * A single test checks what GdtFeatureAttributes derives from different inputs. A hole gives the
 * Axis type with its origin at the bottom, a unit K normal and both end points. A plane with a
 * longer normal gives it back at unit length. A bore without end planes gives its own point, and
 * null input is refused.
 */
using MidaVex.GdtAnalysis;
using MidaVex.Geometry;
using Xunit;

namespace MidaVex.GenerativeToleranceSchemes.Tests
{
    public class FeatureAttributesTests
    {
        [Fact]
        public void CylinderGivesAxisAndEnds_PlaneGivesNormal_NullGivesFalse()
        {
            GdtFeatureAttributes attr = new GdtFeatureAttributes();
            Assert.True(attr.SetAttributes(Build.Hole("H1", 3, 4, 1, 10)));
            Assert.Equal(GdtFeatureAttributes.GdtFeatureType.Axis, attr.Type);
            Assert.Equal((3.0, 4.0, 0.0), (attr.Origin.X, attr.Origin.Y, attr.Origin.Z));
            // Compared to 9 decimal places, as the normal comes from a computation.
            Assert.Equal(1.0, attr.Normal.K, 9);
            Assert.Equal((3.0, 4.0, 10.0), (attr.Top.X, attr.Top.Y, attr.Top.Z));
            Assert.Equal((3.0, 4.0, 0.0), (attr.Bottom.X, attr.Bottom.Y, attr.Bottom.Z));

            // The normal is given as (0, 2, 0), and the assert below expects (0, 1, 0), so the
            // result must be scaled to unit length.
            GdtFeatureAttributes plane = new GdtFeatureAttributes(Build.Plane("P", 0, 0, 5, 0, 2, 0));
            Assert.Equal(GdtFeatureAttributes.GdtFeatureType.Plane, plane.Type);
            Assert.Equal((0.0, 1.0, 0.0), (plane.Normal.I, plane.Normal.J, plane.Normal.K));

            // A compound hole whose bore has no end planes keeps the bore's point as its origin.
            GdtCylinder bore = new GdtCylinder();
            GeoCylinder g = new GeoCylinder();
            g.XYZIJKR(3, 4, 0, 0, 0, 1, 1);
            bore.SetNomCylinder(g);
            GdtCompoundHole hole = new GdtCompoundHole();
            hole.GetSubFeatures().Add(bore);
            GeoPoint origin = new GdtFeatureAttributes(hole).Origin;
            Assert.Equal((3.0, 4.0, 0.0), (origin.X, origin.Y, origin.Z));

            // With null input, SetAttributes returns false rather than throwing.
            Assert.False(new GdtFeatureAttributes().SetAttributes(null));
        }
    }
}
