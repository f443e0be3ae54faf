/*
 * Checks the types around the scheme: whether an assembly method's datum tiers are valid, the
 * basic dimensions made for a position tolerance, the per-hole dimensions for a pattern distance,
 * and lookup in the collection classes. Most tests build a tolerance or assembly by hand from
 * block planes and holes, call one creating method, then read its Status and output collection.
 * Each collection's CopyTo is checked to insert the source at the given index and shift the
 * target's existing items right, not overwrite them.
 */
using System;
using System.Linq;
using MidaVex.GdtAnalysis;
using MidaVex.GdtAnalysisSupport;
using Xunit;

namespace MidaVex.GenerativeToleranceSchemes.Tests
{
    public class AssemblyFeaturesTests
    {
        [Fact]
        public void PerpendicularPlanesAreValid_ParallelSecondaryIsNot()
        {
            GdtPlane[] b = Build.Block();
            GdtAssemblyFeatures assy = new GdtAssemblyFeatures();
            assy.PrimaryFeatures.Add(b[0]);
            assy.SecondaryFeatures.Add(b[1]);
            assy.TertiaryFeatures.Add(b[2]);
            // Three mutually perpendicular block planes as primary, secondary and tertiary make a
            // valid method.
            Assert.True(assy.IsValid());

            GdtAssemblyFeatures parallel = new GdtAssemblyFeatures();
            parallel.PrimaryFeatures.Add(b[0]);
            parallel.SecondaryFeatures.Add(b[3]);
            // b[3] is parallel to b[0], so a secondary that cannot orient anything beyond the
            // primary fails validation.
            Assert.False(parallel.IsValid());
            // The check leaves no datum behind on the features.
            Assert.Equal(0, b[0].GetAppliedAnnotations().Count);

            // Copying into a longer collection inserts at the index and keeps what was there.
            GdtAssemblyFeaturesCollection methods = new GdtAssemblyFeaturesCollection();
            methods.Add(assy);
            GdtAssemblyFeaturesCollection target = new GdtAssemblyFeaturesCollection();
            target.Add(parallel);
            target.Add(parallel);
            methods.CopyTo(target, 0);
            // One item inserted at 0 into a list of two gives three: assy, then both parallel
            // entries.
            Assert.Equal(new[] { assy, parallel, parallel }, target.Cast<GdtAssemblyFeatures>());
        }
    }

    public class BasicDimensionSchemeTests
    {
        /// <summary>
        /// Builds a 0.1 position tolerance that references A, B and C on block planes 0, 1 and 2.
        /// </summary>
        private static GdtPosition Position(GdtFeature feature, GdtPlane[] b)
        {
            GdtPosition pos = new GdtPosition { Feature = feature, Tolerance = 0.1 };
            pos.SetPrimaryDatums(Build.Datums(b[0]));
            pos.SetSecondaryDatums(Build.Datums(b[1]));
            pos.SetTertiaryDatums(Build.Datums(b[2]));
            return pos;
        }

        [Fact]
        public void LinearDimensionsLocateEachHoleFromDatumsBAndC()
        {
            GdtPlane[] b = Build.Block();
            GdtPattern pattern = Build.Pattern(Build.Hole("H1", 20, 15, 3, 20), Build.Hole("H2", 70, 45, 3, 20));
            GdtBasicDimensionScheme scheme = new GdtBasicDimensionScheme();
            Assert.True(scheme.CreateBasicDimensions(Position(pattern, b)));
            Assert.Equal(BasicDimensionSchemeStatus.Successful, scheme.Status);
            // The collection is only read by index here, so it is walked through Range; values are
            // rounded to 6 places to absorb floating-point error.
            var fromB = Enumerable.Range(0, scheme.BasicDimensions.Count).Select(i => scheme.BasicDimensions[i])
                .Where(d => d.DatumFeature == b[1]).Select(d => Math.Round(d.BasicDimension, 6)).OrderBy(v => v).ToArray();
            var fromC = Enumerable.Range(0, scheme.BasicDimensions.Count).Select(i => scheme.BasicDimensions[i])
                .Where(d => d.DatumFeature == b[2]).Select(d => Math.Round(d.BasicDimension, 6)).OrderBy(v => v).ToArray();
            // B measures x and C measures y: holes at (20, 15) and (70, 45) give 20 and 70 from B
            // and 15 and 45 from C, four dimensions in all.
            Assert.Equal(new[] { 20.0, 70.0 }, fromB);
            Assert.Equal(new[] { 15.0, 45.0 }, fromC);

            // Copied twice into one collection, the second time at 1: all eight are kept.
            GdtBasicDimensionCollection all = new GdtBasicDimensionCollection();
            scheme.BasicDimensions.CopyTo(all, 0);
            // The first copy gives d0 to d3; inserting again at 1 gives d0, d0, d1, d2, d3, d1,
            // d2, d3, so all[7] is d3.
            scheme.BasicDimensions.CopyTo(all, 1);
            Assert.Equal(8, all.Count);
            Assert.Same(scheme.BasicDimensions[3], all[7]);

            // The same scheme on a tolerance that only A locates has no datum to measure x or y from.
            GdtPosition onlyA = new GdtPosition { Feature = Build.Hole("H3", 40, 30, 3, 20), Tolerance = 0.1 };
            onlyA.SetPrimaryDatums(Build.Datums(b[0]));
            // Reusing the scheme still returns true, but its earlier four dimensions are gone,
            // leaving an empty list.
            Assert.True(scheme.CreateBasicDimensions(onlyA));
            Assert.Empty(scheme.BasicDimensions);
        }

        [Fact]
        public void PolarDimensionsOnACircularPattern()
        {
            GdtPlane[] b = Build.Block();
            GdtPattern pattern = Build.Pattern(Enumerable.Range(0, 6).Select(i => (GdtFeature)Build.Hole("H" + i,
                50 + 10 * Math.Cos(i * Math.PI / 3), 30 + 10 * Math.Sin(i * Math.PI / 3), 2, 20)).ToArray());
            GdtBasicDimensionScheme scheme = new GdtBasicDimensionScheme();
            Assert.True(scheme.CreateBasicDimensions(Position(pattern, b), GdtBasicDimension.BasicDimensionType.Polar));
            var dims = Enumerable.Range(0, scheme.BasicDimensions.Count).Select(i => scheme.BasicDimensions[i]).ToList();
            var polar = dims.Where(d => d.DimensionType == GdtBasicDimension.BasicDimensionType.Polar).ToList();
            // Six holes 60 degrees apart give five angular steps of π/3 each.
            Assert.Equal(5, polar.Count);
            Assert.All(polar, d => Assert.Equal(Math.PI / 3, d.BasicDimension, 6));
            // One radius dimension gives the circle's radius of 10.
            Assert.Equal(10.0, dims.Single(d => d.DimensionType == GdtBasicDimension.BasicDimensionType.Radius).BasicDimension, 6);
        }

        [Fact]
        public void NullAnnotationGivesFalseAndNullTolerance()
        {
            GdtBasicDimensionScheme scheme = new GdtBasicDimensionScheme();
            Assert.False(scheme.CreateBasicDimensions(null));
            // A null tolerance returns false and records why in Status.
            Assert.Equal(BasicDimensionSchemeStatus.NullTolerance, scheme.Status);
        }
    }

    public class PatternDimensionsTests
    {
        [Fact]
        public void OneDimensionAHoleAlongTheDirection_NullGivesNullTolerance()
        {
            GdtPlane[] b = Build.Block();
            GdtDistanceBetween db = new GdtDistanceBetween
            {
                Feature = Build.Pattern(Build.Hole("H1", 20, 15, 3, 20), Build.Hole("H2", 70, 45, 3, 20)),
                OriginFeature = b[1],
                Direction = GdtDistanceBetween.GdtDistanceBetweenDirection.gdbTheX,
            };
            GdtPatternDimensions pd = new GdtPatternDimensions();
            Assert.True(pd.CreateDimensions(db));
            Assert.Equal(2, pd.Dimensions.Count);
            // One dimension per hole, along x from plane B: 20 and 70.
            Assert.Equal(new[] { 20.0, 70.0 }, new[] { pd.Dimensions[0].Dimension, pd.Dimensions[1].Dimension }.OrderBy(v => v));

            GdtPatternDimensionCollection all = new GdtPatternDimensionCollection();
            pd.Dimensions.CopyTo(all, 0);
            pd.Dimensions.CopyTo(all, 1);
            // Inserting [p0, p1] at 1 into [p0, p1] gives p0, p0, p1, p1.
            Assert.Equal(new[] { pd.Dimensions[0], pd.Dimensions[0], pd.Dimensions[1], pd.Dimensions[1] }, new[] { all[0], all[1], all[2], all[3] });

            GdtPatternDimensions none = new GdtPatternDimensions();
            Assert.False(none.CreateDimensions(null));
            Assert.Equal(GdtPatternDimensions.PatternDimensionsStatus.NullTolerance, none.Status);
            // A single hole is no pattern: the call fails and says why.
            db.Feature = Build.Hole("H3", 40, 30, 3, 20);
            Assert.False(none.CreateDimensions(db));
            Assert.Equal(GdtPatternDimensions.PatternDimensionsStatus.InvalidToleranceFeature, none.Status);
        }
    }

    public class PartCollectionTests
    {
        [Fact]
        public void FindsAPartByName_MissingNameThrows()
        {
            GdtPartCollection parts = new GdtPartCollection();
            GdtPart bracket = new GdtPart { Name = "Bracket" };
            parts.Add(new GdtPart { Name = "Plate" });
            parts.Add(bracket);
            // The indexer looks parts up by Name, and a missing name throws
            // IndexOutOfRangeException instead of returning null.
            Assert.Same(bracket, parts["Bracket"]);
            Assert.Throws<IndexOutOfRangeException>(() => parts["Shaft"]);

            GdtPartCollection target = new GdtPartCollection();
            target.Add(new GdtPart { Name = "Shaft" });
            target.Add(new GdtPart { Name = "Hub" });
            target.Add(new GdtPart { Name = "Pin" });
            parts.CopyTo(target, 1);
            // Plate and Bracket are inserted at 1 into Shaft, Hub, Pin, pushing Hub and Pin to the
            // end.
            Assert.Equal(new[] { "Shaft", "Plate", "Bracket", "Hub", "Pin" }, Enumerable.Range(0, target.Count).Select(i => target[i].Name));
        }
    }
}
