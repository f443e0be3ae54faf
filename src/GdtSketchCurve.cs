/*
 * Represents a sketch curve as an ordered polyline of tessellation points. PlanePoints appends
 * those points to a caller's collection. DirectedLineIntersections counts how many polyline
 * segments a directed line crosses ahead of its origin. Both feature-creation methods ignore their
 * arguments and build a bare GdtSurface named and tagged with Id, store it in Feature and return
 * it.
 */
using MidaVex.Geometry;
using MidaVex.GdtAnalysis;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MidaVex.GenerativeToleranceSchemes
{
    [GuidAttribute("847C6885-D9E3-415E-8E17-F5EDE59072E8")]
    public class GdtSketchCurve : GdtSketchObject
    {
        /// <summary>
        /// Consecutive points form the segments, so order matters; the getter hands out this same
        /// instance for callers to fill.
        /// </summary>
        private GeoPointCollection _tesselationPts = new GeoPointCollection();

        public GdtSketchCurve()
        {
        }

        public GeoPointCollection TesselationPoints
        {
            get { return _tesselationPts; }
        }

        internal override void PlanePoints(GeoPointCollection pts)
        {
            foreach (GeoPoint currPt in _tesselationPts)
                pts.Add(currPt);
        }

        internal override GdtFeature CreateExtrudeFeature(GeoUnitVector plnnormal, bool isOuterLoop, List<GdtSketchObject> loop)
        {
            GdtSurface currFeature = new GdtSurface();
            currFeature.Name = Id.ToString();
            currFeature.Tag = Id;
            Feature = currFeature;
            return (currFeature);
        }

        internal override int DirectedLineIntersections(GeoLine directedLine)
        {
            int nInt = 0;

            GeoLine currLine = new GeoLine();
            // With fewer than two points the loop never runs and the count is zero.
            for (int i = 1; i < _tesselationPts.Count; i++)
            {
                // Each segment is a line starting at point i and pointing back toward point i-1.
                currLine.XYZIJK(_tesselationPts[i].X, _tesselationPts[i].Y, _tesselationPts[i].Z, _tesselationPts[i - 1].X - _tesselationPts[i].X, _tesselationPts[i - 1].Y - _tesselationPts[i].Y, _tesselationPts[i - 1].Z - _tesselationPts[i].Z);
                GeoPoint iPt = GeoPoint.Intersect(directedLine, currLine);
                if (iPt != null)
                {
                    GeoVector ptRef = new GeoVector(iPt.X - directedLine.X, iPt.Y - directedLine.Y, iPt.Z - directedLine.Z);
                    GeoVector dirComp = new GeoVector(directedLine.I, directedLine.J, directedLine.K);
                    // Only hits strictly ahead of the directed line's origin count; a hit exactly
                    // at the origin gives a zero dot product and is skipped.
                    if (ptRef.Dot(dirComp) > 0)
                    {
                        // test if the int pt is positioned between the segment end points
                        double persDist = _tesselationPts[i].Distance(_tesselationPts[i - 1]);
                        GeoUnitVector cuv = new GeoUnitVector(currLine.I, currLine.J, currLine.K);
                        GeoVector basisCuv = new GeoVector(cuv.I, cuv.J, cuv.K);
                        GeoVector intVec = new GeoVector(iPt.X - _tesselationPts[i].X, iPt.Y - _tesselationPts[i].Y, iPt.Z - _tesselationPts[i].Z);
                        // The projection is compared with the segment length to keep hits within
                        // the segment. The range (0, persDist] excludes the point-i end and
                        // includes the i-1 end. For a segment from i=(0,0,0) to i-1=(2,0,0), a hit
                        // at (2,0,0) gives 2 and counts, while a hit at (0,0,0) gives 0 and does
                        // not. A vertex shared by two segments is therefore counted once.
                        double prj = basisCuv.Dot(intVec);
                        if (prj > 0 && prj <= persDist)
                            nInt++;
                    }
                }
            }
            return (nInt);
        }

        internal override GdtFeature CreateRevolveFeature(GdtSketchLine revolveAxis, MidaVex.Geometry.GeoUnitVector plnnormal, bool isOuterLoop, List<GdtSketchObject> loop)
        {
            GdtSurface currFeature = new GdtSurface();
            currFeature.Name = Id.ToString();
            currFeature.Tag = Id;
            Feature = currFeature;
            return currFeature;
        }


    }
}
