/*
 * Exercises the generative tolerance scheme on a small solid part. Each test builds a part from
 * block planes and holes, and SchemeFor wraps it in one assembly method whose tiers become datums
 * A, B and C. The test then adjusts rules or feature flags, runs CreateTolerances, and reads the
 * results back per feature through On. The scheme writes into the part's Annotations collection,
 * and every assert inspects that collection. Rules and flags are always set before
 * CreateTolerances is called, and Undo is checked to empty the collection again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MidaVex.GdtAnalysis;
using MidaVex.GdtAnalysisSupport;
using MidaVex.Geometry;
using Xunit;

namespace MidaVex.GenerativeToleranceSchemes.Tests
{
    public class GenerativeSchemeTests
    {
        /// <summary>
        /// Builds the standard fixture: the block's planes and two through holes, all added to one
        /// part, with the first three planes as the A, B and C tiers.
        /// </summary>
        private static GdtGenerativeToleranceSchemes Scheme(out GdtPart part, out GdtPlane[] block, out GdtCylinder[] holes)
        {
            part = new GdtPart { Name = "Block" };
            block = Build.Block();
            // The first two numbers of each hole are the positions the later checks expect back;
            // for example, H1's 20 and 15 reappear as its plus-minus distances.
            holes = new[] { Build.Hole("H1", 20, 15, 3, 20), Build.Hole("H2", 70, 45, 4, 20) };
            foreach (GdtFeature f in block)
                part.Features.Add(f);
            foreach (GdtFeature f in holes)
                part.Features.Add(f);
            // block[3] is left out of the assembly method; it is parallel to block[0], which is
            // why the invalid-method test swaps it in as secondary.
            return SchemeFor(part, block[0], block[1], block[2]);
        }

        /// <summary>
        /// Matches by reference on Feature and returns a fresh list, so one feature's annotations
        /// can be queried by several asserts in turn.
        /// </summary>
        internal static List<GdtAnnotation> On(GdtPart part, GdtFeature f)
        {
            return part.Annotations.Cast<GdtAnnotation>().Where(a => a.Feature == f).ToList();
        }

        [Fact]
        public void BlockGetsDatumsFormLocationAndHoleTolerances_UndoTakesThemAway()
        {
            GdtGenerativeToleranceSchemes scheme = Scheme(out GdtPart part, out GdtPlane[] block, out GdtCylinder[] holes);
            Assert.True(scheme.CreateTolerances());
            // Single throws unless each of the three planes carries exactly one datum, so this
            // also rules out duplicate datums; the identifiers must come out A, B, C in tier
            // order.
            Assert.Equal(new[] { "A", "B", "C" }, Enumerable.Range(0, 3).Select(i => On(part, block[i]).OfType<GdtDatum>().Single().DatumIdentifier));
            Assert.Contains(On(part, block[0]), a => a is GdtFlatness);
            // B and C must each carry a tolerance that references datums and is not the datum
            // itself.
            Assert.Contains(On(part, block[1]), a => a is GdtWithDatums && !(a is GdtDatum));
            Assert.Contains(On(part, block[2]), a => a is GdtWithDatums && !(a is GdtDatum));
            foreach (GdtCylinder h in holes)
            {
                Assert.Contains(On(part, h), a => a is GdtDiameter);
                GdtPosition pos = On(part, h).OfType<GdtPosition>().Single();
                // Every hole's position tolerance must have plane A as its first primary datum
                // reference.
                Assert.Equal(block[0], pos.GetPrimaryDatums()[0].Datum.Feature);
            }
            Assert.All(part.Annotations.Cast<GdtAnnotation>(), a => Assert.False(string.IsNullOrEmpty(a.Name)));

            scheme.Undo();
            // Undo must clear both the part's collection and each feature's own list of applied
            // annotations.
            Assert.Equal(0, part.Annotations.Count);
            Assert.Equal(0, holes[0].GetAppliedAnnotations().Count);
        }
    
        [Fact]
        public void NoValidAssemblyMethodOr2DWithoutViewAddsNothing()
        {
            GdtGenerativeToleranceSchemes scheme = Scheme(out GdtPart part, out GdtPlane[] block, out _);
            // 2D mode with no view set makes CreateTolerances return false.
            scheme.IsIn2DMode = true;
            Assert.False(scheme.CreateTolerances());

            GdtGenerativeToleranceSchemes invalid = Scheme(out GdtPart part2, out GdtPlane[] block2, out _);
            // Replacing the secondary tier with block[3], which is parallel to the primary, makes
            // the assembly method invalid.
            invalid.AssemblyFeatures[0].SecondaryFeatures.Clear();
            invalid.AssemblyFeatures[0].SecondaryFeatures.Add(block2[3]);
            Assert.False(invalid.CreateTolerances());
            // The sum is zero only if neither the 2D scheme nor the invalid scheme added anything.
            Assert.Equal(0, part.Annotations.Count + part2.Annotations.Count);
        }

        [Fact]
        public void PlusMinusLocatesHolesFromBAndCWithDistances()
        {
            GdtGenerativeToleranceSchemes scheme = Scheme(out GdtPart part, out GdtPlane[] block, out GdtCylinder[] holes);
            // Holes are then located by plus-minus distances instead of a position tolerance.
            scheme.Rules.PlusMinusForLocation = true;
            Assert.True(scheme.CreateTolerances());
            List<GdtDistanceBetween> dists = On(part, holes[0]).OfType<GdtDistanceBetween>().ToList();
            Assert.Empty(On(part, holes[0]).OfType<GdtPosition>());
            // Names and values are sorted separately, so only the two sets are checked, not which
            // plane gives which distance; H1 at (20, 15) yields 15 and 20.
            Assert.Equal(new[] { "Front", "Left" }, dists.Select(d => d.OriginFeature.Name).OrderBy(n => n));
            Assert.Equal(new[] { 15.0, 20.0 }, dists.Select(d => d.ComputeNominal()).OrderBy(v => v));
        }

        [Fact]
        public void BlindHoleGetsADepth_ApplySizeOffGivesNoSizeOrDepth()
        {
            GdtGenerativeToleranceSchemes scheme = Scheme(out GdtPart part, out _, out GdtCylinder[] holes);
            // Only H2 is blind, so only H2 should get a depth.
            holes[1].IsBlind = true;
            Assert.True(scheme.CreateTolerances());
            Assert.Empty(On(part, holes[0]).OfType<GdtDepth>());
            Assert.Single(On(part, holes[1]).OfType<GdtDepth>());

            GdtGenerativeToleranceSchemes noSize = Scheme(out GdtPart part2, out _, out GdtCylinder[] holes2);
            holes2[1].IsBlind = true;
            noSize.Rules.ApplySize = false;
            Assert.True(noSize.CreateTolerances());
            // Distances are excluded from this filter, so location distances may remain while size
            // dimensions are absent.
            Assert.DoesNotContain(part2.Annotations.Cast<GdtAnnotation>(), a => a is GdtDimensionTolerance && !(a is GdtDistanceBetween));
            // With sizes off, the blind hole still gets its position.
            Assert.Single(On(part2, holes2[1]).OfType<GdtPosition>());
        }

        private static GdtGenerativeToleranceSchemes SchemeFor(GdtPart part, params GdtFeature[] tiers)
        {
            GdtGenerativeToleranceSchemes scheme = new GdtGenerativeToleranceSchemes { Part = part };
            GdtAssemblyFeatures assy = new GdtAssemblyFeatures();
            // Tier i goes to level i. More than three tiers would index past the array and throw,
            // while fewer leave the later levels empty, as in the two-tier call below.
            GdtFeatureCollection[] levels = { assy.PrimaryFeatures, assy.SecondaryFeatures, assy.TertiaryFeatures };
            for (int i = 0; i < tiers.Length; i++)
                levels[i].Add(tiers[i]);
            scheme.AssemblyFeatures.Add(assy);
            return scheme;
        }

        /// <summary>A plate of the block's planes and a circular pattern of six holes, the holes first.</summary>
        private static GdtPart Plate(out GdtPlane[] block, out GdtPattern pattern)
        {
            GdtPart part = new GdtPart { Name = "Plate" };
            // Hole i sits at angle i times 60 degrees on a radius-10 circle about (50, 30); for
            // example, H0 is at (60, 30) and H3 at (40, 30).
            GdtFeature[] holes = Enumerable.Range(0, 6).Select(i => (GdtFeature)Build.Hole("H" + i,
                50 + 10 * Math.Cos(i * Math.PI / 3), 30 + 10 * Math.Sin(i * Math.PI / 3), 2, 20)).ToArray();
            pattern = Build.Pattern(holes);
            pattern.SetPatternType(GdtPattern.GdtPatternType.Circular_Pattern);
            block = Build.Block();
            foreach (GdtFeature f in holes.Concat(new GdtFeature[] { pattern }).Concat(block))
                part.Features.Add(f);
            return part;
        }

        [Fact]
        public void ACircularPatternIsLocatedAsOne_AsSecondaryDatumItTakesTheSecondaryTolerance()
        {
            GdtPart part = Plate(out GdtPlane[] block, out GdtPattern pattern);
            Assert.True(SchemeFor(part, block[0], block[1], block[2]).CreateTolerances());
            // The pattern itself gets exactly one diameter and one position, rather than each of
            // the six holes standing alone.
            Assert.Single(On(part, pattern).OfType<GdtDiameter>());
            Assert.Single(On(part, pattern).OfType<GdtPosition>());

            GdtPart part2 = Plate(out GdtPlane[] block2, out GdtPattern pattern2);
            // With only two tiers, the pattern serves as datum B and the tertiary level stays
            // empty.
            GdtGenerativeToleranceSchemes scheme = SchemeFor(part2, block2[0], pattern2);
            Assert.True(scheme.CreateTolerances());
            Assert.Equal(scheme.Rules.SecondaryFOSValue, On(part2, pattern2).OfType<GdtPosition>().Single().Tolerance);
        }

        [Fact]
        public void ExtrudeChainLocatesItsHolesFromItsOwnPlanesAndFromEachOther()
        {
            GdtPart part = new GdtPart { Name = "Block" };
            GdtPlane[] block = Build.Block();
            foreach (GdtFeature f in block)
                part.Features.Add(f);
            GdtExtrude pocket = new GdtExtrude { Name = "Pocket" };
            pocket.SetNomNormal(new GeoUnitVector(0, 0, 1));
            GdtCylinder[] holes = { Build.Hole("H1", 30, 20, 3, 20), Build.Hole("H2", 60, 40, 3, 20) };
            // Going by the expected distances, PL lies at x 10 and PF at y 10; both planes and
            // both holes also become sub-features of the pocket.
            foreach (GdtFeature f in new GdtFeature[] { Build.Plane("PL", 10, 30, 10, -1, 0, 0), Build.Plane("PF", 50, 10, 10, 0, -1, 0), holes[0], holes[1] })
            {
                part.Features.Add(f);
                pocket.GetSubFeatures().Add(f);
            }
            part.Features.Add(pocket);
            GdtGenerativeToleranceSchemes scheme = SchemeFor(part, block[0], block[1], block[2]);
            scheme.Rules.PlusMinusForLocation = true;
            // Chain dimensioning only takes effect here because plus-minus location and extrude
            // cylinder tolerancing are both switched on.
            scheme.Rules.ExtrudeDimensioningType = GdtToleranceSchemeRules.DimensionType.Chain;
            scheme.ToleranceExtrudeCylinders = true;
            Assert.True(scheme.CreateTolerances());
            // Formats each distance as the origin's name and nominal, sorted, so the pairing of
            // origin and value is checked.
            string[] From(GdtFeature f) => On(part, f).OfType<GdtDistanceBetween>().Select(d => d.OriginFeature.Name + " " + d.ComputeNominal()).OrderBy(n => n).ToArray();
            // H1 at (30, 20) is 30 − 10 = 20 from PL and 20 − 10 = 10 from PF.
            Assert.Equal(new[] { "PF 10", "PL 20" }, From(holes[0]));
            // In a chain, H2 at (60, 40) is measured from H1, not from the pocket's planes: 30 in
            // x and 20 in y.
            Assert.Equal(new[] { "H1 20", "H1 30" }, From(holes[1]));
        }
    }
}
