/*
 * Drives GdtSketchToleranceSchemes from 2D geometry. Tests add loops of lines, arcs, circles and
 * curves, set SketchUsage to Extrude or Revolve, then call CreateTolerances with the sketch
 * objects chosen as datums A, B and C. The returned annotations sit on 3D features the scheme
 * builds, so checks map each feature back to its sketch object with GetSketchObject. That method's
 * second argument is the previously found object, and null starts the walk. A loop must be created
 * with AddLoop before entities can be put into it by its index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MidaVex.GdtAnalysis;
using MidaVex.Geometry;
using Xunit;

namespace MidaVex.GenerativeToleranceSchemes.Tests
{
    public class SketchTests
    {
        /// <summary>
        /// Static counter shared by all tests in the class; pre-incremented, so every entity gets a
        /// distinct Id starting at 1.
        /// </summary>
        private static int _id;

        private static GdtSketchLine Line(double x1, double y1, double x2, double y2)
        {
            return new GdtSketchLine(x1, y1, 0, x2, y2, 0) { Id = ++_id };
        }

        private static GdtSketchArc Arc(double cx, double cy, double r, double x1, double y1, double x2, double y2)
        {
            // Builds an arc lying in z = 0 with normal +z, the given centre and radius, and the
            // two end points.
            return new GdtSketchArc(cx, cy, 0, 0, 0, 1, r, new GeoPoint(x1, y1, 0), new GeoPoint(x2, y2, 0), true) { Id = ++_id };
        }

        /// <summary>
        /// Turns consecutive x, y pairs into a closed polygon; the modulo wraps the last segment
        /// back to the start, so for four points the fourth line ends at xy[0], xy[1].
        /// </summary>
        private static List<GdtSketchLine> Loop(GdtSketchToleranceSchemes sketch, bool outer, params double[] xy)
        {
            int loop = sketch.AddLoop(outer);
            List<GdtSketchLine> lines = new List<GdtSketchLine>();
            for (int i = 0; i < xy.Length; i += 2)
            {
                GdtSketchLine l = Line(xy[i], xy[i + 1], xy[(i + 2) % xy.Length], xy[(i + 3) % xy.Length]);
                sketch.AddEntityToLoop(loop, l);
                lines.Add(l);
            }
            return lines;
        }

        [Fact]
        public void ExtrudeGivesDatumsOnEdgesAndTolerancesForHoleAndSlot()
        {
            GdtSketchToleranceSchemes sketch = new GdtSketchToleranceSchemes { SketchUsage = GdtSketchUsageType.Extrude };
            // outer[0] is the bottom edge from (0, 0) to (100, 0) and outer[3] the left edge from
            // (0, 60) to (0, 0).
            List<GdtSketchLine> outer = Loop(sketch, true, 0, 0, 100, 0, 100, 60, 0, 60);
            GdtSketchCircle hole = new GdtSketchCircle(20, 15, 0, 0, 0, 1, 3) { Id = ++_id };
            // A circle alone in an inner loop becomes a hole; the 20 by 10 rectangle below becomes
            // a slot.
            sketch.AddEntityToLoop(sketch.AddLoop(false), hole);
            List<GdtSketchLine> slot = Loop(sketch, false, 60, 35, 80, 35, 80, 45, 60, 45);

            // Datum A is the sketch plane, B the left edge and C the bottom edge.
            GdtAnnotationCollection annos = sketch.CreateTolerances(sketch.SketchPlane, outer[3], outer[0]);
            var list = annos.Cast<GdtAnnotation>().ToList();
            var datums = list.OfType<GdtDatum>().Select(d => sketch.GetSketchObject(d.Feature, null)).ToList();
            Assert.Equal(new GdtSketchObject[] { sketch.SketchPlane, outer[3], outer[0] }, datums);
            GdtFeature holeFeature = list.Single(a => a is GdtDiameter).Feature;
            Assert.Same(hole, sketch.GetSketchObject(holeFeature, null));
            Assert.Contains(list, a => a is GdtPosition && a.Feature == holeFeature);
            GdtFeature slotFeature = list.Single(a => a is GdtWidth).Feature;
            // The rectangle turns into a closed slot feature, with width, length and position
            // tolerances on that one feature.
            Assert.IsType<GdtClosedSlot3D>(slotFeature);
            Assert.Contains(list, a => a is GdtLength && a.Feature == slotFeature);
            Assert.Contains(list, a => a is GdtPosition && a.Feature == slotFeature);

            // The slot's four sides share its feature: the walk visits each in turn, then stops.
            List<GdtSketchObject> walk = new List<GdtSketchObject>();
            // Each call passes the last object found, until null ends the walk.
            for (GdtSketchObject so = sketch.GetSketchObject(slotFeature, null); so != null; so = sketch.GetSketchObject(slotFeature, so))
                walk.Add(so);
            Assert.Equal(slot, walk);
        }

        [Fact]
        public void RevolveTolerancesTheRevolvedFeatures_NoAxisNothing()
        {
            GdtSketchToleranceSchemes sketch = new GdtSketchToleranceSchemes { SketchUsage = GdtSketchUsageType.Revolve };
            // A stepped shaft about the x axis, with a 45 degree chamfer on the step.
            List<GdtSketchLine> p = Loop(sketch, true, 0, 0, 50, 0, 50, 10, 35, 10, 30, 15, 30, 20, 0, 20);
            // Without RevolveAxis the revolve has no axis, and nothing is made.
            Assert.Empty(sketch.CreateTolerances(p[6], p[5], null));

            // p0 runs from (0, 0) to (50, 0), along the x axis.
            sketch.RevolveAxis = p[0];
            // Datum A is p6, the end face at x 0; datum B is p5, the radius-20 diameter from (30,
            // 20) to (0, 20).
            GdtAnnotationCollection annos = sketch.CreateTolerances(p[6], p[5], null);
            var list = annos.Cast<GdtAnnotation>().ToList();
            Assert.Equal(new GdtSketchObject[] { p[6], p[5] }, list.OfType<GdtDatum>().Select(d => sketch.GetSketchObject(d.Feature, null)));
            // p2 runs from (50, 10) to (35, 10), 10 from the axis, so its cylinder has R 10.
            GdtFeature small = list.Where(a => a is GdtDiameter).Select(a => a.Feature).Single(f => sketch.GetSketchObject(f, null) == p[2]);
            Assert.Equal(10, ((GdtCylinder)small).GetNomCylinder().R, 9);
            Assert.Contains(list, a => a is GdtWithDatums && !(a is GdtDatum) && a.Feature == small);
            // The datum axis B stands square to the end face A: it is only oriented to it.
            Assert.Contains(list, a => a is GdtPerpendicularity && sketch.GetSketchObject(a.Feature, null) == p[5]);
            // The chamfer's cone runs along the revolve axis.
            Assert.Equal(1, Math.Abs(list.Select(a => a.Feature).OfType<GdtCone>().First().GetNomCone().I), 9);
            // p1, the end face at x 50, also gets an annotation as a plane.
            Assert.Contains(list, a => a.Feature is GdtPlane && sketch.GetSketchObject(a.Feature, null) == p[1]);
        }

        [Fact]
        public void EmptySketchOrLoopOutOfRangeGivesNothing()
        {
            GdtSketchToleranceSchemes sketch = new GdtSketchToleranceSchemes { SketchUsage = GdtSketchUsageType.Extrude };
            // With no loops added, the result is empty.
            Assert.Empty(sketch.CreateTolerances(sketch.SketchPlane, null, null));
            Assert.False(sketch.AddEntityToLoop(0, Line(0, 0, 1, 0)));
            sketch.AddLoop(true);
            // After one AddLoop, only index 0 is valid; 1 and −1 are rejected.
            Assert.False(sketch.AddEntityToLoop(1, Line(0, 0, 1, 0)));
            Assert.False(sketch.AddEntityToLoop(-1, Line(0, 0, 1, 0)));
        }

        [Fact]
        public void ADatumEdgeSplitInTwoKeepsItsDatum_ASecondRunUsesTheNewFeatures()
        {
            GdtSketchToleranceSchemes sketch = new GdtSketchToleranceSchemes { SketchUsage = GdtSketchUsageType.Extrude };
            // The bottom edge is drawn as two collinear pieces; the first is datum C.
            List<GdtSketchLine> outer = Loop(sketch, true, 0, 0, 50, 0, 100, 0, 100, 60, 0, 60);
            sketch.AddEntityToLoop(sketch.AddLoop(false), new GdtSketchCircle(20, 15, 0, 0, 0, 1, 3) { Id = ++_id });
            // The same sketch is run twice and must give the same datums both times.
            for (int run = 0; run < 2; run++)
            {
                GdtAnnotationCollection annos = sketch.CreateTolerances(sketch.SketchPlane, outer[4], outer[0]);
                    var datums = annos.Cast<GdtAnnotation>().OfType<GdtDatum>().ToList();
                Assert.Equal(new GdtSketchObject[] { sketch.SketchPlane, outer[4], outer[0] }, datums.Select(d => sketch.GetSketchObject(d.Feature, null)));
                // Datum C's plane spans both pieces: 50 + 50 = 100.
                Assert.Equal(100, ((GdtPlane)datums[2].Feature).NomLength, 9);
            }

            // A round end drawn as two quarter arcs, the first of them datum B, keeps datum B.
            GdtSketchToleranceSchemes round = new GdtSketchToleranceSchemes { SketchUsage = GdtSketchUsageType.Extrude };
            int loop = round.AddLoop(true);
            // The arc has centre (60, 20) and radius 20, from (60, 0) to (80, 20); the next arc
            // continues to (60, 40).
            GdtSketchArc quarter = Arc(60, 20, 20, 60, 0, 80, 20);
            foreach (GdtSketchObject so in new GdtSketchObject[] { Line(0, 0, 60, 0), quarter, Arc(60, 20, 20, 80, 20, 60, 40), Line(60, 40, 0, 40), Line(0, 40, 0, 0) })
                round.AddEntityToLoop(loop, so);
            // With C null, only A and B are made.
            var roundDatums = round.CreateTolerances(round.SketchPlane, quarter, null).Cast<GdtAnnotation>().OfType<GdtDatum>();
            Assert.Equal(new GdtSketchObject[] { round.SketchPlane, quarter }, roundDatums.Select(d => round.GetSketchObject(d.Feature, null)));
        }

        [Fact]
        public void AFaceWhoseRayCrossesACurveTwiceStillFacesOutOfTheMaterial()
        {
            GdtSketchToleranceSchemes sketch = new GdtSketchToleranceSchemes { SketchUsage = GdtSketchUsageType.Extrude };
            // Drawn clockwise: a block with a slot cut in from the right by a curve, so the ray from
            // the bottom edge up through the material crosses the curve twice and the top edge once.
            int loop = sketch.AddLoop(true);
            GdtSketchLine bottom = Line(100, 0, 0, 0);
            GdtSketchCurve slot = new GdtSketchCurve { Id = ++_id };
            // The curve runs down the right side, cutting in to x 30 between y 40 and y 20, so
            // material spans x 30 to 100 only below y 20 and above y 40.
            double[] xy = { 100, 60, 100, 40, 30, 40, 30, 20, 100, 20, 100, 0 };
            for (int i = 0; i < xy.Length; i += 2)
                slot.TesselationPoints.Add(new GeoPoint(xy[i], xy[i + 1], 0));
            foreach (GdtSketchObject so in new GdtSketchObject[] { bottom, Line(0, 0, 0, 60), Line(0, 60, 100, 60), slot })
                sketch.AddEntityToLoop(loop, so);
            GdtAnnotationCollection annos = sketch.CreateTolerances(sketch.SketchPlane, bottom, null);
            GdtFeature face = annos.Cast<GdtAnnotation>().OfType<GdtDatum>().Single(d => sketch.GetSketchObject(d.Feature, null) == bottom).Feature;
            // A ray up from the bottom at x 50 crosses y 20, y 40 and y 60, three times in all;
            // the face's J of −1 still points down, away from the material above it.
            Assert.Equal(-1.0, ((GdtPlane)face).GetNomPlane().J, 9);
        }
    }
}
