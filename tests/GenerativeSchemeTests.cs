using System.Collections.Generic;
using System.Linq;
using MidaVex.GdtAnalysis;
using MidaVex.GdtAnalysisSupport;
using Xunit;

namespace MidaVex.GenerativeToleranceSchemes.Tests
{
    public class GenerativeSchemeTests
    {
        private static GdtGenerativeToleranceSchemes Scheme(out GdtPart part, out GdtPlane[] block, out GdtCylinder[] holes)
        {
            part = new GdtPart { Name = "Block" };
            block = Build.Block();
            holes = new[] { Build.Hole("H1", 20, 15, 3, 20), Build.Hole("H2", 70, 45, 4, 20) };
            foreach (GdtFeature f in block)
                part.Features.Add(f);
            foreach (GdtFeature f in holes)
                part.Features.Add(f);
            GdtGenerativeToleranceSchemes scheme = new GdtGenerativeToleranceSchemes { Part = part };
            GdtAssemblyFeatures assy = new GdtAssemblyFeatures();
            assy.PrimaryFeatures.Add(block[0]);
            assy.SecondaryFeatures.Add(block[1]);
            assy.TertiaryFeatures.Add(block[2]);
            scheme.AssemblyFeatures.Add(assy);
            return scheme;
        }

        internal static List<GdtAnnotation> On(GdtPart part, GdtFeature f)
        {
            return part.Annotations.Cast<GdtAnnotation>().Where(a => a.Feature == f).ToList();
        }

        [Fact]
        public void BlockGetsDatumsFormLocationAndHoleTolerances_UndoTakesThemAway()
        {
            GdtGenerativeToleranceSchemes scheme = Scheme(out GdtPart part, out GdtPlane[] block, out GdtCylinder[] holes);
            Assert.True(scheme.CreateTolerances());
            Assert.Equal(new[] { "A", "B", "C" }, Enumerable.Range(0, 3).Select(i => On(part, block[i]).OfType<GdtDatum>().Single().DatumIdentifier));
            Assert.Contains(On(part, block[0]), a => a is GdtFlatness);
            Assert.Contains(On(part, block[1]), a => a is GdtWithDatums && !(a is GdtDatum));
            Assert.Contains(On(part, block[2]), a => a is GdtWithDatums && !(a is GdtDatum));
            foreach (GdtCylinder h in holes)
            {
                Assert.Contains(On(part, h), a => a is GdtDiameter);
                GdtPosition pos = On(part, h).OfType<GdtPosition>().Single();
                Assert.Equal(block[0], pos.GetPrimaryDatums()[0].Datum.Feature);
            }
            Assert.All(part.Annotations.Cast<GdtAnnotation>(), a => Assert.False(string.IsNullOrEmpty(a.Name)));

            scheme.Undo();
            Assert.Equal(0, part.Annotations.Count);
            Assert.Equal(0, holes[0].GetAppliedAnnotations().Count);
        }
    
        [Fact]
        public void NoValidAssemblyMethodOr2DWithoutViewAddsNothing()
        {
            GdtGenerativeToleranceSchemes scheme = Scheme(out GdtPart part, out GdtPlane[] block, out _);
            scheme.IsIn2DMode = true;
            Assert.False(scheme.CreateTolerances());

            GdtGenerativeToleranceSchemes invalid = Scheme(out GdtPart part2, out GdtPlane[] block2, out _);
            invalid.AssemblyFeatures[0].SecondaryFeatures.Clear();
            invalid.AssemblyFeatures[0].SecondaryFeatures.Add(block2[3]);
            Assert.False(invalid.CreateTolerances());
            Assert.Equal(0, part.Annotations.Count + part2.Annotations.Count);
        }

        [Fact]
        public void PlusMinusLocatesHolesFromBAndCWithDistances()
        {
            GdtGenerativeToleranceSchemes scheme = Scheme(out GdtPart part, out GdtPlane[] block, out GdtCylinder[] holes);
            scheme.Rules.PlusMinusForLocation = true;
            Assert.True(scheme.CreateTolerances());
            List<GdtDistanceBetween> dists = On(part, holes[0]).OfType<GdtDistanceBetween>().ToList();
            Assert.Empty(On(part, holes[0]).OfType<GdtPosition>());
            Assert.Equal(new[] { "Front", "Left" }, dists.Select(d => d.OriginFeature.Name).OrderBy(n => n));
            Assert.Equal(new[] { 15.0, 20.0 }, dists.Select(d => d.ComputeNominal()).OrderBy(v => v));
        }

        [Fact]
        public void BlindHoleGetsADepth_ApplySizeOffGivesNoSizeOrDepth()
        {
            GdtGenerativeToleranceSchemes scheme = Scheme(out GdtPart part, out _, out GdtCylinder[] holes);
            holes[1].IsBlind = true;
            Assert.True(scheme.CreateTolerances());
            Assert.Empty(On(part, holes[0]).OfType<GdtDepth>());
            Assert.Single(On(part, holes[1]).OfType<GdtDepth>());

            GdtGenerativeToleranceSchemes noSize = Scheme(out GdtPart part2, out _, out GdtCylinder[] holes2);
            holes2[1].IsBlind = true;
            noSize.Rules.ApplySize = false;
            Assert.True(noSize.CreateTolerances());
            Assert.DoesNotContain(part2.Annotations.Cast<GdtAnnotation>(), a => a is GdtDimensionTolerance && !(a is GdtDistanceBetween));
            Assert.Single(On(part2, holes2[1]).OfType<GdtPosition>());
        }
    }
}
