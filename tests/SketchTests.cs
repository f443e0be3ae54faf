using System.Collections.Generic;
using System.Linq;
using MidaVex.GdtAnalysis;
using MidaVex.Geometry;
using Xunit;

namespace MidaVex.GenerativeToleranceSchemes.Tests
{
    public class SketchTests
    {
        private static int _id;

        private static GdtSketchLine Line(double x1, double y1, double x2, double y2)
        {
            return new GdtSketchLine(x1, y1, 0, x2, y2, 0) { Id = ++_id };
        }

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
            List<GdtSketchLine> outer = Loop(sketch, true, 0, 0, 100, 0, 100, 60, 0, 60);
            GdtSketchCircle hole = new GdtSketchCircle(20, 15, 0, 0, 0, 1, 3) { Id = ++_id };
            sketch.AddEntityToLoop(sketch.AddLoop(false), hole);
            List<GdtSketchLine> slot = Loop(sketch, false, 60, 35, 80, 35, 80, 45, 60, 45);

            GdtAnnotationCollection annos = sketch.CreateTolerances(sketch.SketchPlane, outer[3], outer[0]);
            var list = annos.Cast<GdtAnnotation>().ToList();
            var datums = list.OfType<GdtDatum>().Select(d => sketch.GetSketchObject(d.Feature, null)).ToList();
            Assert.Equal(new GdtSketchObject[] { sketch.SketchPlane, outer[3], outer[0] }, datums);
            GdtFeature holeFeature = list.Single(a => a is GdtDiameter).Feature;
            Assert.Same(hole, sketch.GetSketchObject(holeFeature, null));
            Assert.Contains(list, a => a is GdtPosition && a.Feature == holeFeature);
            GdtFeature slotFeature = list.Single(a => a is GdtWidth).Feature;
            Assert.IsType<GdtClosedSlot3D>(slotFeature);
            Assert.Contains(list, a => a is GdtLength && a.Feature == slotFeature);
            Assert.Contains(list, a => a is GdtPosition && a.Feature == slotFeature);

            // The slot's four sides share its feature: the walk visits each in turn, then stops.
            List<GdtSketchObject> walk = new List<GdtSketchObject>();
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
            Assert.Empty(sketch.CreateTolerances(p[6], p[5], null));

            sketch.RevolveAxis = p[0];
            GdtAnnotationCollection annos = sketch.CreateTolerances(p[6], p[5], null);
            var list = annos.Cast<GdtAnnotation>().ToList();
            Assert.Equal(new GdtSketchObject[] { p[6], p[5] }, list.OfType<GdtDatum>().Select(d => sketch.GetSketchObject(d.Feature, null)));
            GdtFeature small = list.Where(a => a is GdtDiameter).Select(a => a.Feature).Single(f => sketch.GetSketchObject(f, null) == p[2]);
            Assert.Equal(10, ((GdtCylinder)small).GetNomCylinder().R, 9);
            Assert.Contains(list, a => a is GdtWithDatums && !(a is GdtDatum) && a.Feature == small);
            // The datum axis B stands square to the end face A: it is only oriented to it.
            Assert.Contains(list, a => a is GdtPerpendicularity && sketch.GetSketchObject(a.Feature, null) == p[5]);
            Assert.Contains(list, a => a.Feature is GdtCone);
            Assert.Contains(list, a => a.Feature is GdtPlane && sketch.GetSketchObject(a.Feature, null) == p[1]);
        }

        [Fact]
        public void EmptySketchOrLoopOutOfRangeGivesNothing()
        {
            GdtSketchToleranceSchemes sketch = new GdtSketchToleranceSchemes { SketchUsage = GdtSketchUsageType.Extrude };
            Assert.Empty(sketch.CreateTolerances(sketch.SketchPlane, null, null));
            Assert.False(sketch.AddEntityToLoop(0, Line(0, 0, 1, 0)));
            sketch.AddLoop(true);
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
            for (int run = 0; run < 2; run++)
            {
                GdtAnnotationCollection annos = sketch.CreateTolerances(sketch.SketchPlane, outer[4], outer[0]);
                    var datums = annos.Cast<GdtAnnotation>().OfType<GdtDatum>().ToList();
                Assert.Equal(new GdtSketchObject[] { sketch.SketchPlane, outer[4], outer[0] }, datums.Select(d => sketch.GetSketchObject(d.Feature, null)));
                Assert.Equal(100, ((GdtPlane)datums[2].Feature).NomLength, 9);
            }
        }
    }
}
